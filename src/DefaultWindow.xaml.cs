/*
 * The window restores the day's ETF arbitrages for each logged-in account from server queries,
 * lets the user start new ones for a chosen account and ETF, and charts the fund price against
 * IOPV plus per-minute premium and discount spreads. Static dictionaries hold the arbitrage lists
 * (keyed by account, then symbol) and one PriceInfo per symbol. Initialize fills them on first
 * construction, so they outlive any single window instance. Changing SymbolID or SelectedAcctID
 * swaps in the matching list and price settings, moves the quote subscription and resets the
 * charts. Chart proxies and a one-second timer push updates through the dispatcher, and OnDispose
 * writes operation records and alert points to the local database.
 */
namespace ETFArbitragingWindow
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using BLToolkit.Data.Linq;
    using CRootGUI.Common;
    using CRootGUI.Common.Commands;
    using CRootGUI.Common.Database;
    using CRootGUI.Common.Helpers;
    using Cubic.Account;
    using Cubic.GlobalInfo;
    using Cubic.Quotation;
    using Cubic.Quotation.ChartBase;
    using Cubic.Trade;
    using Cubic.Wizard;
    using ETFArbitragingWindow.Chart;
    using ETFArbitragingWindow.DBModel;
    using ETFArbitragingWindow.Model;
    using ETFArbMessages;
    using OPPORTUNE = ETFArbitragingWindow.DBModel.OPPORTUNE;
    using OptStatus = ETFArbitragingWindow.Model.OptStatus;
    using DPFlag = ETFArbitragingWindow.Model.DPFlag;

    public class DefaultWindow : WindowBase
    {
        #region 数据绑定属性
        /// <summary>
        /// 标识 ETFSymbols 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ETFSymbolsProperty =
            DependencyProperty.Register("ETFSymbols", typeof(ObservableCollection<SymbolBase>), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// ETF商品
        /// </summary>
        public ObservableCollection<SymbolBase> ETFSymbols
        {
            get { return (ObservableCollection<SymbolBase>)this.GetValue(ETFSymbolsProperty); }
            set { this.SetValue(ETFSymbolsProperty, value); }
        }

        private string _symbolID;

        /// <summary>
        /// Holds the ServerCode of the selected ETF. The setter runs NeedSettleArbitrageChanged
        /// before raising PropertyChanged, so a binding notified of the new symbol already sees the
        /// matching arbitrage list, PriceInfo and quote subscription. Assigning the value it
        /// already has returns at once and triggers nothing.
        /// </summary>
        public string SymbolID
        {
            get { return _symbolID; }
            set
            {
                if (_symbolID == value)
                {
                    return;
                }

                _symbolID = value;
                NeedSettleArbitrageChanged();
                this.OnPropertyChanged("SymbolID");
            }
        }

        /// <summary>
        /// The last SymbolID that NeedSettleArbitrageChanged switched to in full. It is written
        /// only at the end of a completed switch. An unknown symbol returns early and leaves it
        /// pointing at the symbol still on screen, and a repeated call for the same symbol is
        /// skipped.
        /// </summary>
        private string lastValidSymbolID;
        #region 商品名称
        private string _selectedSymbolName;

        public string SelectedSymbolName
        {
            get { return _selectedSymbolName; }
            set
            {
                if (_selectedSymbolName == value)
                {
                    return;
                }

                _selectedSymbolName = value;
                this.OnPropertyChanged("SelectedSymbolName");
            }
        }
        #endregion
        #region 基金商品

        /// <summary>
        /// 标识 FundSymbolID 依赖属性。
        /// </summary>
        public static readonly DependencyProperty FundSymbolIDProperty =
            DependencyProperty.Register("FundSymbolID", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 基金商品
        /// </summary>
        public string FundSymbolID
        {
            get { return (string)this.GetValue(FundSymbolIDProperty); }
            set { this.SetValue(FundSymbolIDProperty, value); }
        }

        public event PropertyChangedHandler FundSymbolIDChanged;
        #endregion

        #region 账户信息
        /// <summary>
        /// 标识 SelectedAcctID 依赖属性。
        /// </summary>
        public static readonly DependencyProperty SelectedAcctIDProperty =
            DependencyProperty.Register("SelectedAcctID", typeof(AccountInfo), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 账户信息
        /// </summary>
        public AccountInfo SelectedAcctID
        {
            get { return (AccountInfo)this.GetValue(SelectedAcctIDProperty); }
            set { this.SetValue(SelectedAcctIDProperty, value); }
        }

        /// <summary>
        /// The constructor attaches SelectedAcctIdChanged here. That handler rebinds the arbitrage
        /// list for the newly chosen account and clears the chart markers.
        /// </summary>
        public event PropertyChangedHandler SelectedAcctIDChanged;
        #endregion

        #region 可结算套利

        /// <summary>
        /// The arbitrage list for the selected account and symbol. SetNeedSettleArbitrages replaces
        /// it with the very instance stored in _arbitrageDic, so anything added to it is also in
        /// the static store that later windows read.
        /// </summary>
        private ObservableCollection<Arbitrage> _needSettleArbitrages = new ObservableCollection<Arbitrage>();

        public ObservableCollection<Arbitrage> NeedSettleArbitrages
        {
            get { return _needSettleArbitrages; }
            set
            {
                if (_needSettleArbitrages == value)
                {
                    return;
                }

                _needSettleArbitrages = value;
                this.OnPropertyChanged("NeedSettleArbitrages");
            }
        }
        #endregion

        #region 申赎份数

        /// <summary>
        /// 标识 OrderQty 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OrderQtyProperty =
            DependencyProperty.Register("OrderQty", typeof(int), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 申赎份数
        /// </summary>
        public int OrderQty
        {
            // The default of 1 is the quantity handed to each new Arbitrage in BuyStkOrFund until
            // the user changes it.
            get { return (int)this.GetValue(OrderQtyProperty); }
            set { this.SetValue(OrderQtyProperty, value); }
        }
        #endregion
        #region 报价方式

        /// <summary>
        /// 标识 PriceStrategys 依赖属性。
        /// </summary>
        public static readonly DependencyProperty PriceStrategysProperty =
            DependencyProperty.Register("PriceStrategys", typeof(ObservableCollection<GlobalConst>), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 报价方式
        /// </summary>
        public ObservableCollection<GlobalConst> PriceStrategys
        {
            get { return (ObservableCollection<GlobalConst>)this.GetValue(PriceStrategysProperty); }
            set { this.SetValue(PriceStrategysProperty, value); }
        }

        /// <summary>
        /// 标识 PriceStrategyStrings 依赖属性。
        /// </summary>
        public static readonly DependencyProperty PriceStrategyStringsProperty =
            DependencyProperty.Register("PriceStrategyStrings", typeof(ObservableCollection<string>), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 BuyFundPriceString 依赖属性。
        /// </summary>
        public static readonly DependencyProperty BuyFundPriceStringProperty =
            DependencyProperty.Register("BuyFundPriceString", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 SellFundPriceString 依赖属性。
        /// </summary>
        public static readonly DependencyProperty SellFundPriceStringProperty =
            DependencyProperty.Register("SellFundPriceString", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        public ObservableCollection<string> PriceStrategyStrings
        {
            get { return (ObservableCollection<string>)this.GetValue(PriceStrategyStringsProperty); }
            set { this.SetValue(PriceStrategyStringsProperty, value); }
        }

        public event PropertyChangedHandler PriceStrategyStringsChanged;

        public string BuyFundPriceString
        {
            get { return (string)this.GetValue(BuyFundPriceStringProperty); }
            set { this.SetValue(BuyFundPriceStringProperty, value); }
        }

        /// <summary>
        /// The constructor attaches OnBuyFundPriceStringChanged. SetFundPriceString detaches it
        /// while writing BuyFundPriceString, so showing stored settings neither re-parses them nor
        /// pushes them to every arbitrage again.
        /// </summary>
        public event PropertyChangedHandler BuyFundPriceStringChanged;

        public string SellFundPriceString
        {
            get { return (string)this.GetValue(SellFundPriceStringProperty); }
            set { this.SetValue(SellFundPriceStringProperty, value); }
        }

        /// <summary>
        /// Paired with OnSellFundPriceStringChanged in the same way as the buy event above.
        /// </summary>
        public event PropertyChangedHandler SellFundPriceStringChanged;
        #endregion

        /// <summary>
        /// 标识 BuyStkCommand 依赖属性。
        /// </summary>
        public static readonly DependencyProperty BuyStkCommandProperty =
            DependencyProperty.Register("BuyStkCommand", typeof(ICommand), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));

        /// <summary>
        /// The command parameter is the DPFlag of the arbitrage to start. The constructor wires it
        /// to BuyStkOrFund, gated by CanBuy.
        /// </summary>
        public ICommand BuyStkCommand
        {
            get { return (ICommand)this.GetValue(BuyStkCommandProperty); }
            set { this.SetValue(BuyStkCommandProperty, value); }
        }

        /// <summary>
        /// 标识 ShowDetailCommand 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ShowDetailCommandProperty =
            DependencyProperty.Register("ShowDetailCommand", typeof(ICommand), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));

        /// <summary>
        /// Takes the Arbitrage to show and opens it in the single shared detail window. CanExecute
        /// always returns true.
        /// </summary>
        public ICommand ShowDetailCommand
        {
            get { return (ICommand)this.GetValue(ShowDetailCommandProperty); }
            set { this.SetValue(ShowDetailCommandProperty, value); }
        }

        #region 买入价格策略

        private string _buyStkPriceStrategy;

        /// <summary>
        /// The stock buy strategy string is copied into CurrentPriceInfo and pushed to every
        /// arbitrage in the current list before PropertyChanged is raised. An unchanged value does
        /// neither.
        /// </summary>
        public string BuyStkPriceStrategy
        {
            get { return _buyStkPriceStrategy; }
            set
            {
                if (_buyStkPriceStrategy == value)
                {
                    return;
                }

                _buyStkPriceStrategy = value;
                OnBuyStkPriceStrategyChanged();
                this.OnPropertyChanged("BuyStkPriceStrategy");
            }
        }
        #endregion

        #region 卖出价格策略

        private string _sellStkPriceStrategy;

        /// <summary>
        /// Same flow as BuyStkPriceStrategy, for the stock sell side.
        /// </summary>
        public string SellStkPriceStrategy
        {
            get { return _sellStkPriceStrategy; }
            set
            {
                if (_sellStkPriceStrategy == value)
                {
                    return;
                }

                _sellStkPriceStrategy = value;
                OnSellStkPriceStrategyChanged();
                this.OnPropertyChanged("SellStkPriceStrategy");
            }
        }
        #endregion

        #region 可操作的套利集合

        private ObservableCollection<Arbitrage> _allArbitrages;

        /// <summary>
        /// A flat list of arbitrages across all accounts and symbols. It stays null until
        /// OnFirstActived builds it from _arbitrageDic. BuyStkOrFund then appends each new
        /// arbitrage here as well as to the per-symbol list.
        /// </summary>
        public ObservableCollection<Arbitrage> AllArbitrages
        {
            get { return _allArbitrages; }
            set
            {
                if (_allArbitrages == value)
                {
                    return;
                }

                _allArbitrages = value;
                this.OnPropertyChanged("AllArbitrages");
            }
        }
        #endregion
        #region 操作记录

        /// <summary>
        /// 标识 OperatingList 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OperatingListProperty =
            DependencyProperty.Register("OperatingList", typeof(ObservableCollection<OperatingRecord>), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(new ObservableCollection<OperatingRecord>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 操作记录
        /// </summary>
        public ObservableCollection<OperatingRecord> OperatingList
        {
            // The metadata default is a single collection object, so every DefaultWindow that
            // never assigns OperatingList reads the same instance. OnLoaded clears and refills it
            // from the local database, and OnDispose writes it back.
            get { return (ObservableCollection<OperatingRecord>)this.GetValue(OperatingListProperty); }
            set { this.SetValue(OperatingListProperty, value); }
        }
        #endregion

        #region 选中的套利

        /// <summary>
        /// 标识 SelectedArbitrage 依赖属性。
        /// </summary>
        public static readonly DependencyProperty SelectedArbitrageProperty =
            DependencyProperty.Register("SelectedArbitrage", typeof(Arbitrage), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        public Arbitrage SelectedArbitrage
        {
            // The two-way bound selection of the arbitrage grid. AllArbitragesDoubleClickCommand
            // reads it to jump to that arbitrage's account and symbol.
            get { return (Arbitrage)this.GetValue(SelectedArbitrageProperty); }
            set { this.SetValue(SelectedArbitrageProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Fee rates keyed by InternalAcctId and rebuilt by Initialize. An account whose fee query
        /// returned no answer or no group maps to an empty list instead of being absent.
        /// </summary>
        public static Dictionary<long, List<TradingFee>> AllFees { get; set; }

        /// <summary>
        /// Disposes every arbitrage in the static store by flattening accounts, then symbols, then
        /// each list. The dictionaries stay in place and still hold the disposed objects.
        /// </summary>
        public static void DisposeStaticInfo()
        {
            foreach (var arbitrage in _arbitrageDic.Values.SelectMany(dics => dics.Values.SelectMany(dic => dic)))
            {
                arbitrage.Dispose();
            }
        }

        #region 保存过失败汇报
        /// <summary>
        /// Arbitrages that Initialize could not rebuild. OnLoaded shows them in
        /// FailedArbitrageAlert after the operation records load. The list is static and is cleared
        /// only when Initialize runs.
        /// </summary>
        private static List<FailedArbitrageInfo> _failedArbitrages = new List<FailedArbitrageInfo>();

        /// <summary>
        ///  标识 ShowMoreSettingCommond 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ShowMoreSettingCommondProperty =
            DependencyProperty.Register("ShowMoreSettingCommond", typeof(IControlCommand), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));

        /// <summary>
        /// Opens the MoreSetting dialog through ShowMoreSetting. It is always enabled.
        /// </summary>
        public IControlCommand ShowMoreSettingCommond
        {
            get { return (IControlCommand)this.GetValue(ShowMoreSettingCommondProperty); }
            set { this.SetValue(ShowMoreSettingCommondProperty, value); }
        }
        #endregion

        #region 成员变量

        /// <summary>
        /// The static store: account, then symbol key, then that pair's arbitrage list. Initialize
        /// fills it from the server, and SetNeedSettleArbitrages adds empty entries on demand. The
        /// lists inside are the same objects bound as NeedSettleArbitrages, so arbitrages added in
        /// one window remain for the next.
        /// </summary>
        private static readonly Dictionary<Cubic.Account.AccountInfo, Dictionary<string, ObservableCollection<Arbitrage>>> _arbitrageDic = new Dictionary<Cubic.Account.AccountInfo, Dictionary<string, ObservableCollection<Arbitrage>>>();
        /// <summary>
        /// One PriceInfo per symbol key. Initialize hands the same object to each Arbitrage
        /// restored for that symbol, so the window and those arbitrages share it. A symbol switch
        /// reuses the stored object, and OnDispose clears the dictionary.
        /// </summary>
        private static Dictionary<string, PriceInfo> _priceInfos = new Dictionary<string, PriceInfo>();
        #endregion
        #region 当前报价信息

        /// <summary>
        ///  标识 CurrentPriceInfo 依赖属性。
        /// </summary>
        public static readonly DependencyProperty CurrentPriceInfoProperty =
            DependencyProperty.Register("CurrentPriceInfo", typeof(PriceInfo), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(new PriceInfo(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// The PriceInfo of the selected symbol, taken from _priceInfos. The fund and stock price
        /// handlers change this object in place and then call ChangePriceInfo on each current
        /// arbitrage, so the choices stay with the symbol.
        /// </summary>
        public PriceInfo CurrentPriceInfo
        {
            get { return (PriceInfo)this.GetValue(CurrentPriceInfoProperty); }
            set { this.SetValue(CurrentPriceInfoProperty, value); }
        }

        public static readonly DependencyProperty SellFundStringProperty =
            DependencyProperty.Register("SellFundString", typeof(string), typeof(DefaultWindow), new UIPropertyMetadata(""));

        public static readonly DependencyProperty BuyFundStringProperty =
            DependencyProperty.Register("BuyFundString", typeof(string), typeof(DefaultWindow), new UIPropertyMetadata(""));
        public string SellFundString
        {
            get { return (string)GetValue(SellFundStringProperty); }
            set { SetValue(SellFundStringProperty, value); }
        }

        public string BuyFundString
        {
            get { return (string)GetValue(BuyFundStringProperty); }
            set { SetValue(BuyFundStringProperty, value); }
        }
        #endregion

        #region 初始化

        /// <summary>
        /// Called by the constructor only while the static _isInit flag is false. For each account
        /// with IsLoginCheck set, it queries fee rates and ETF arbitrage info, then rebuilds
        /// today's arbitrages into _arbitrageDic. It creates account entries, symbol lists and one
        /// shared PriceInfo per symbol where missing. _priceInfos and _failedArbitrages are cleared
        /// first; _arbitrageDic is not.
        /// </summary>
        private static void Initialize()
        {
            GlobalInfo.Initialize();
            _priceInfos.Clear();
            _failedArbitrages.Clear();
            AllFees = new Dictionary<long, List<TradingFee>>();
            //通过账户恢复套利
            foreach (var account in Cubic.Account.AccountCenter.Instance.AccountInfos.Where(x => x.IsLoginCheck))
            {
                // 账户费率，供 GetCustTradingFee 查询
                var feeAns = Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(new QRYCustTradingFeeREQ { InternalAcctId = account.InternalAcctId }, 15000) as QRYCustTradingFeeANS;
                AllFees[account.InternalAcctId] = feeAns == null || feeAns.CustTradingFeeGroup == null
                    ? new List<TradingFee>()
                    : feeAns.CustTradingFeeGroup.Select(x => new TradingFee { BsType = x.BsType, CommisionRate = x.CommisionRate, ExchID = x.ExchID, FeeType = x.FeeType, StkType = x.StkType, TradeType = x.TradeType, ValueType = x.ValueType }).ToList();

                var qryReq = new QRYETFArbInfoREQ { InternalAcctId = account.InternalAcctId };
                QRYETFArbInfoANS qryAns =
                    Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(qryReq, 15000) as
                    QRYETFArbInfoANS;
                // With no answer, or if either response group is null, the account gets no entry at
                // all. SetNeedSettleArbitrages creates an empty one later when needed.
                if (qryAns != null && qryAns.ETFArbBatchSerialNoGroupGroup != null && qryAns.ETFArbitragingInfosGroup != null)
                {
                    // Entries are created only when missing, so an account already present keeps
                    // its earlier symbol lists.
                    if (!_arbitrageDic.ContainsKey(account))
                    {
                        _arbitrageDic[account] = new Dictionary<string, ObservableCollection<Arbitrage>>();
                    }

                    //遍历账户下所有的套利
                    foreach (QRYETFArbInfoANS.ETFArbitragingInfos.ETFArbitragingInfosItem item in qryAns.ETFArbitragingInfosGroup)
                    {
                        // Arbitrages ordered before today are skipped. For example, one placed
                        // yesterday at 14:55 converts to a time earlier than DateTime.Today, which
                        // is midnight, and is not restored.
                        if (DateTimeHelper.ToDateTime(item.OrderTime) < DateTime.Today)
                        {
                            continue;
                        }

                        // The symbol key is ExchID followed by FundCode.
                        // NeedSettleArbitrageChanged and SetNeedSettleArbitrages look up the same
                        // dictionaries by SymbolID, so restored lists and prices are found only
                        // where this key equals the ETF's ServerCode.
                        var fundCodeInfo = item.ExchID + item.FundCode;
                        if (!_arbitrageDic[account].ContainsKey(fundCodeInfo))
                        {
                            _arbitrageDic[account][fundCodeInfo] = new ObservableCollection<Arbitrage>();
                        }

                        if (!_priceInfos.ContainsKey(fundCodeInfo))
                        {
                            _priceInfos[fundCodeInfo] = new PriceInfo();
                        }

                        // The Arbitrage constructor receives the batch serial groups, the list it
                        // joins and the shared PriceInfo. Only a NullReferenceException is caught;
                        // it becomes a FailedArbitrageInfo entry and a log line. Any other
                        // exception leaves Initialize and the window constructor, and _isInit
                        // stays false.
                        try
                        {
                            var arbitrage = new Arbitrage(item, qryAns.ETFArbBatchSerialNoGroupGroup, _arbitrageDic[account][fundCodeInfo], _priceInfos[fundCodeInfo]);
                            _arbitrageDic[account][fundCodeInfo].Add(arbitrage);
                        }
                        catch (System.NullReferenceException ex)
                        {
                            // An ArbitrageType of 0 is shown as 溢价 and any other value as 折价. The
                            // same number is cast to DPFlag.
                            _failedArbitrages.Add(new FailedArbitrageInfo
                                                      {
                                                          AcctID = item.AcctID,
                                                          ArbitrageNo = item.ArbitrageNo,
                                                          OrderTime = DateTimeHelper.ToDateTime(item.OrderTime),
                                                          FundCode = item.FundCode,
                                                          ArbitrageType = item.ArbitrageType == 0 ? "溢价" : "折价",
                                                          OptStatus = (OptStatus)item.OptStatus,
                                                          DPFlag = (DPFlag)item.ArbitrageType
                                                      });
                            GlobalInfo.PlatformProxy.LogErrMsg("未找到对应汇报信息，恢复套利失败。套利号：{0}，失败原因：{1}", item.ArbitrageNo, ex.ToString());
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Order matters here. Initialize fills the static stores before anything reads them.
        /// LoadComponent must run before InitChartBaseInfo, because the chart setup fetches named
        /// elements from the loaded XAML. If no ETF passes the filter, the constructor returns
        /// before any symbol is chosen: SymbolID stays null, CanBuy stays false and no quotes are
        /// subscribed.
        /// </summary>
        public DefaultWindow()
        {
            var sw = Stopwatch.StartNew();
            if (!_isInit)
            {
                Initialize();
                _isInit = true;
            }

            #region 取得产品内容
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("DefaultWindow.xaml"));
            InitChartBaseInfo();
            // Only symbols with ETFType "1" and an ExchID of '0' or '1' are listed, sorted by
            // ExchID and then Code. The first of them is the fallback symbol used below.
            ETFSymbols = new ObservableCollection<SymbolBase>(QuotationCenter.QuotCenter.ETFSymbols.Where(x =>
            {
                if (x.ETFType == "1")
                {
                    if (x.ExchID.Equals('0'))
                    {
                        return true;
                    }
                }

                if (x.ExchID.Equals('1') && x.ETFType == "1")
                {
                    return true;
                }
                return false;
            }).OrderBy(x => x.ExchID).ThenBy(x => x.Code));

            // Both lists come from the PriceStrategy constants. The string list holds their
            // DisplayName values, which is the text the fund price handlers match typed input
            // against.
            PriceStrategys =
                new ObservableCollection<GlobalConst>(GlobalConst.GetGlobalConstDataList("PriceStrategy"));
            PriceStrategyStrings = new ObservableCollection<string>(GlobalConst.GetGlobalConstDataList("PriceStrategy").Select(x => x.DisplayName));
            CurrentPriceInfo = new PriceInfo();
            #endregion

            // ShowDetailCommand and ShowMoreSettingCommond are always enabled. BuyStkCommand
            // depends on CanBuy, which needs an account and a symbol.
            ShowDetailCommand = new DelegateCommand<Arbitrage>(ShowDetail, x => true);
            ShowMoreSettingCommond = new ControlCommand(ShowMoreSetting, x => true);
            BuyStkCommand = new DelegateCommand<DPFlag>(BuyStkOrFund, CanBuy);
            // The price-string handlers are attached before the two strings are set to 自动, so
            // those first writes can reach them. The writes apply to the PriceInfo created just
            // above. NeedSettleArbitrageChanged later swaps in the per-symbol PriceInfo and
            // redisplays it through SetFundPriceString.
            SelectedAcctIDChanged += this.SelectedAcctIdChanged;
            BuyFundPriceStringChanged += this.OnBuyFundPriceStringChanged;
            SellFundPriceStringChanged += this.OnSellFundPriceStringChanged;
            BuyFundPriceString = "自动";
            SellFundPriceString = "自动";
            if (!ETFSymbols.Any())
            {
                return;
            }

            // The SymbolID setter already switches the symbol and subscribes through
            // NeedSettleArbitrageChanged. The lines below then repeat the lookup and subscription
            // for the same symbol.
            // A saved Config.SymbolID that is no longer listed falls back to the first ETF.
            SymbolID = ETFSymbols.Any(x => x.ServerCode == GlobalInfo.Config.SymbolID)
                     ? GlobalInfo.Config.SymbolID
                     : ETFSymbols.First().ServerCode;

            _etfSymbol = QuotationCenter.QuotCenter.ETFSymbols.First(x => x.ServerCode == SymbolID);
            if (_etfSymbol == null)
            {
                throw new NullReferenceException("找不到选中的ETF商品");
            }

            // _fundSymbol is the fund itself, looked up by the ETF's TargetCode. CalcPremiumDiff
            // and CalcDiscountDiff price it against the basket.
            _fundSymbol = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.TargetCode);
            _symbols = new List<SymbolBase>();
            foreach (var constituent in _etfSymbol.Constituents)
            {
                var symbol = QuotationCenter.QuotCenter.GetSymbol(constituent.ExchID + constituent.StkID);
                _symbols.Add(symbol);
            }

            _subscribeProxy.Subscribe(_symbols);
            // GlobalInfo.MainWindowInstance points at this window until OnDispose sets it back to
            // null.
            GlobalInfo.MainWindowInstance = this;
            sw.Stop();
            Trace.WriteLine(sw.ElapsedMilliseconds, "初始化");
            // The call returns at once whenever the SymbolID setter above has already switched to
            // this symbol, because lastValidSymbolID then matches.
            NeedSettleArbitrageChanged();
        }

        #region 各事件响应

        /// <summary>
        /// The quote subscription for the constituent stocks of the current ETF, with four fixed
        /// SymbolField values. NeedSettleArbitrageChanged unsubscribes the old constituents before
        /// subscribing the new ones. OnDispose unsubscribes and disposes the proxy.
        /// </summary>
        private SubscribeProxy _subscribeProxy = new SubscribeProxy(new[] { (SymbolField)17, (SymbolField)43, (SymbolField)45, (SymbolField)65 });

        #region 获得焦点双击拥有焦点

        /// <summary>
        /// A new DelegateCommand is built on every read of this property. The handler walks up the
        /// visual tree from the clicked element until it reaches a DataGridRow. Double-clicks on
        /// headers or empty space find no row and are ignored, as are events already marked
        /// handled.
        /// </summary>
        public ICommand AllArbitragesDoubleClickCommand
        {
            get
            {
                return new DelegateCommand<DataGrid, MouseButtonEventArgs>((s, e) =>
                {
                    if (e.Handled)
                    {
                        return;
                    }

                    var dep = e.OriginalSource as DependencyObject;
                    while (dep != null && !(dep is DataGridRow))
                    {
                        dep = ViewHelper.GetParentObject(dep);
                    }

                    if (dep == null)
                    {
                        return;
                    }

                    // The account is set before the symbol, so when the SymbolID setter switches
                    // symbols, SetNeedSettleArbitrages already reads the arbitrage's account. If
                    // the symbol is already current, only the account change takes effect.
                    if (SelectedArbitrage != null)
                    {
                        SelectedAcctID = SelectedArbitrage.AccountInfo;
                        SymbolID = SelectedArbitrage.SymbolID;
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// Accepts either a number or a PriceStrategy display name. A number such as "3.50" parses
        /// to 3.5, sets IsSellPrice and SellFundPrice, and the text is rewritten as "3.5". If that
        /// write comes back through this handler, it parses to the same value and the next write is
        /// unchanged, so WPF reports no further change. A known display name switches to strategy
        /// mode by InteriorId. Each accepted value is pushed to every arbitrage in the current
        /// list.
        /// </summary>
        public void OnSellFundPriceStringChanged()
        {
            // Empty text is ignored, including the blank written below after a bad entry.
            if (string.IsNullOrEmpty(SellFundPriceString))
            {
                return;
            }

            double price;
            if (double.TryParse(SellFundPriceString, out price))
            {
                CurrentPriceInfo.IsSellPrice = true;
                CurrentPriceInfo.SellFundPrice = price;
                SellFundPriceString = price.ToString();
                foreach (var arbitrage in this.NeedSettleArbitrages)
                {
                    arbitrage.ChangePriceInfo(CurrentPriceInfo);
                }

                return;
            }

            var priceStrategys = GlobalConst.GetGlobalConstDataList("PriceStrategy");
            var myStrategy = priceStrategys.FirstOrDefault(x => x.DisplayName == SellFundPriceString);
            if (myStrategy != null)
            {
                CurrentPriceInfo.IsSellPrice = false;
                CurrentPriceInfo.SellFundPriceStrategy = myStrategy.InteriorId;
                foreach (var arbitrage in this.NeedSettleArbitrages)
                {
                    arbitrage.ChangePriceInfo(CurrentPriceInfo);
                }

                return;
            }

            // Unrecognised text is blanked and reported. CurrentPriceInfo keeps its previous sell
            // setting.
            SellFundPriceString = "";
            MessageBox.Show("输入了错误的价格策略！");
        }

        /// <summary>
        /// Applies the same rules as OnSellFundPriceStringChanged to the buy side. A number sets
        /// IsBuyPrice and BuyFundPrice, a display name sets BuyFundPriceStrategy, and each accepted
        /// value goes to every current arbitrage.
        /// </summary>
        public void OnBuyFundPriceStringChanged()
        {
            if (string.IsNullOrEmpty(BuyFundPriceString))
            {
                return;
            }

            double price;
            if (double.TryParse(BuyFundPriceString, out price))
            {
                CurrentPriceInfo.IsBuyPrice = true;
                CurrentPriceInfo.BuyFundPrice = price;
                BuyFundPriceString = price.ToString();
                foreach (var arbitrage in this.NeedSettleArbitrages)
                {
                    arbitrage.ChangePriceInfo(CurrentPriceInfo);
                }

                return;
            }

            var priceStrategys = GlobalConst.GetGlobalConstDataList("PriceStrategy");
            var myStrategy = priceStrategys.FirstOrDefault(x => x.DisplayName == BuyFundPriceString);
            if (myStrategy != null)
            {
                CurrentPriceInfo.IsBuyPrice = false;
                CurrentPriceInfo.BuyFundPriceStrategy = myStrategy.InteriorId;
                foreach (var arbitrage in this.NeedSettleArbitrages)
                {
                    arbitrage.ChangePriceInfo(CurrentPriceInfo);
                }

                return;
            }

            // For unrecognised text the message is shown but the text is left as typed.
            // CurrentPriceInfo keeps its previous buy setting.
            MessageBox.Show("输入了错误的价格策略！");
        }

        /// <summary>
        /// Shows the stored PriceInfo as text: the numeric price when the matching Is*Price flag is
        /// set, otherwise the DisplayName of the stored strategy. Each handler is detached around
        /// its own write. Reloading a symbol's settings therefore does not re-parse them, push them
        /// to the arbitrages again or raise the error message.
        /// </summary>
        private void SetFundPriceString()
        {
            BuyFundPriceStringChanged -= this.OnBuyFundPriceStringChanged;
            BuyFundPriceString = CurrentPriceInfo.IsBuyPrice ? CurrentPriceInfo.BuyFundPrice.ToString() : GlobalConst.GetGlobalConst("PriceStrategy", CurrentPriceInfo.BuyFundPriceStrategy).DisplayName;
            BuyFundPriceStringChanged += this.OnBuyFundPriceStringChanged;
            SellFundPriceStringChanged -= this.OnSellFundPriceStringChanged;
            SellFundPriceString = CurrentPriceInfo.IsSellPrice ? CurrentPriceInfo.SellFundPrice.ToString() : GlobalConst.GetGlobalConst("PriceStrategy", CurrentPriceInfo.SellFundPriceStrategy).DisplayName;
            SellFundPriceStringChanged += this.OnSellFundPriceStringChanged;
        }

        /// <summary>
        /// Copies the stock buy strategy into the shared CurrentPriceInfo, then passes that object
        /// to ChangePriceInfo on each arbitrage of the current account and symbol. Arbitrages of
        /// other symbols are not touched.
        /// </summary>
        public void OnBuyStkPriceStrategyChanged()
        {
            CurrentPriceInfo.BuyStkPriceStrategy = BuyStkPriceStrategy;
            foreach (var arbitrage in this.NeedSettleArbitrages)
            {
                arbitrage.ChangePriceInfo(CurrentPriceInfo);
            }
        }

        /// <summary>
        /// Stock sell counterpart of OnBuyStkPriceStrategyChanged, limited to the current list in
        /// the same way.
        /// </summary>
        public void OnSellStkPriceStrategyChanged()
        {
            CurrentPriceInfo.SellStkPriceStrategy = SellStkPriceStrategy;
            foreach (var arbitrage in this.NeedSettleArbitrages)
            {
                arbitrage.ChangePriceInfo(CurrentPriceInfo);
            }
        }

        /// <summary>
        /// 第一次显示
        /// </summary>
        protected override void OnFirstActived()
        {
            // Builds the flat list once, in _arbitrageDic order: each account, each symbol, each
            // arbitrage. Arbitrages created afterwards are appended by BuyStkOrFund.
            AllArbitrages = new ObservableCollection<Arbitrage>();
            foreach (var arbitrage in (from dics in _arbitrageDic.Values from dic in dics.Values from arbitrages in dic select arbitrages))
            {
                AllArbitrages.Add(arbitrage);
            }
        }

        /// <summary>
        /// Queues the database work on the dispatcher so it runs after loading. Records older than
        /// today are deleted, and the remaining ones are loaded newest first into OperatingList. A
        /// database failure is logged and reported. The failed-restore alert still opens afterwards
        /// whenever Initialize recorded any failures.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    using (DBConnection connection = GlobalInfo.ConnectionPool.GetConnection())
                    {
                        // Clearing first keeps records from an earlier load from appearing twice
                        // in the shared list.
                        OperatingList.Clear();
                        OPERATINGRECORD.Records.Delete(x => x.OptTime < DateTime.Today);
                        IOrderedQueryable<OPERATINGRECORD> operatingRecords = from item in OPERATINGRECORD.Records orderby item.OptTime descending select item;

                        foreach (OPERATINGRECORD record in operatingRecords)
                        {
                            var operatingRecord = new OperatingRecord();
                            operatingRecord.ArbitrageNo = record.ArbitrageNo;
                            operatingRecord.CodeInfo = record.CodeInfo;
                            operatingRecord.Operating = record.Operating;
                            operatingRecord.OptTime = record.OptTime;
                            operatingRecord.InternalAccountID = record.InternalAccountID;
                            operatingRecord.AccountID = record.AccountID;
                            OperatingList.Add(operatingRecord);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.PlatformProxy.LogErrMsg("无法从本地数据库查询到当天错误:{0}", ex.ToString());
                    MessageBox.Show("无法查询到当天的操作记录");
                }

                if (_failedArbitrages.Any())
                {
                    FailedArbitrageAlert newWin =new FailedArbitrageAlert(_failedArbitrages);
                    newWin.ShowDialog(this);
                }
            }));
        }

        /// <summary>
        /// Handles a click on a chart marker. Arbitrages whose OptStatus is below CreationComplete
        /// in numeric enum order get PROrSell, with the main window as owner. All others open the
        /// detail window.
        /// </summary>
        private void arbitragingItem_Click(object sender, RoutedEventArgs e)
        {
            var arbitragingItem = sender as ArbitragingItem;
            var arbitrage = arbitragingItem.Arbitrage;
            if (arbitrage.OptStatus < OptStatus.CreationComplete)
            {
                arbitrage.PROrSell(ParentWindow.MainWindow);
            }
            else
            {
                ShowDetail(arbitrage);
            }
        }

        /// <summary>
        /// Switches the window to SymbolID; empty or unchanged IDs return early. The steps run in
        /// this order: resolve the ETF and its fund; move the quote subscription from the old
        /// constituents to the new ones; set FundSymbolID; load or create the symbol's PriceInfo
        /// and show it; select the arbitrage list; reset the charts; and only then record
        /// lastValidSymbolID.
        /// </summary>
        private void NeedSettleArbitrageChanged()
        {
            if (string.IsNullOrEmpty(SymbolID) || SymbolID == lastValidSymbolID)
            {
                return;
            }

            // An unknown SymbolID is ignored: the window keeps its last valid symbol.
            var etfSymbol = QuotationCenter.QuotCenter.ETFSymbols.FirstOrDefault(x => x.ServerCode == SymbolID);
            if (etfSymbol == null)
            {
                return;
            }

            _etfSymbol = etfSymbol;
            SelectedSymbolName = _etfSymbol.Name;

            _fundSymbol = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.TargetCode);

            // Unsubscribing has to happen before _symbols is cleared, because that list is the
            // only record of what was subscribed.
            _subscribeProxy.UnSubscribe(_symbols);
            _symbols.Clear();
            foreach (var constituent in _etfSymbol.Constituents)
            {
                var symbol = QuotationCenter.QuotCenter.GetSymbol(constituent.ExchID + constituent.StkID);
                _symbols.Add(symbol);
            }

            Stopwatch sw = Stopwatch.StartNew();
            _subscribeProxy.Subscribe(_symbols);
            sw.Stop();
            Trace.WriteLine(sw.ElapsedMilliseconds, "订阅耗时");

            FundSymbolID = QuotationCenter.QuotCenter.ETFSymbols.First(x => x.ServerCode == SymbolID).TargetCode;
            // PriceInfo is kept per symbol, so switching away from a symbol and back restores its
            // fund and stock price choices. A symbol seen for the first time gets a fresh
            // PriceInfo, stored at once so later edits land in the dictionary.
            if (_priceInfos.ContainsKey(SymbolID))
            {
                CurrentPriceInfo = _priceInfos[SymbolID];
            }
            else
            {
                CurrentPriceInfo = new PriceInfo();
                _priceInfos[SymbolID] = CurrentPriceInfo;
            }

            SetFundPriceString();

            // With no account selected, SetNeedSettleArbitrages returns and the previous list
            // stays bound.
            SetNeedSettleArbitrages();
            // Chart errors are logged and swallowed, so the switch still completes and
            // lastValidSymbolID is updated.
            try
            {
                ChangedSymbol();
            }
            catch (Exception ex)
            {
                GlobalInfo.PlatformProxy.LogErrMsg(ex);
            }

            lastValidSymbolID = SymbolID;

            // The marker strip "Sv" scrolls back to its start, and the toggle "TgB" is refreshed
            // for the new list.
            this.GetElementByName<ScrollViewer>("Sv").ScrollToHorizontalOffset(0);
            ChangeTbStatus(NeedSettleArbitrages);
        }

        /// <summary>
        /// Rebinds the list for the new account and the current symbol, and clears the chart
        /// markers. RefreshView adds markers again from the new list the next time it runs.
        /// </summary>
        public void SelectedAcctIdChanged()
        {
            SetNeedSettleArbitrages();
            ArbitragingPoints.Clear();
            this.GetElementByName<ScrollViewer>("Sv").ScrollToHorizontalOffset(0);
            ChangeTbStatus(NeedSettleArbitrages);
        }

        /// <summary>
        /// Makes NeedSettleArbitrages the very list stored in _arbitrageDic for the selected
        /// account and SymbolID, creating an empty one where missing. If account A is absent, a new
        /// inner dictionary { SymbolID: new list } is added for A. If A is present but has no
        /// SymbolID entry, a new list is added under SymbolID. Because the stored and bound lists
        /// are one object, arbitrages added later persist in the static store.
        /// </summary>
        private void SetNeedSettleArbitrages()
        {
            if (SelectedAcctID == null)
            {
                return;
            }

            if (_arbitrageDic.ContainsKey(SelectedAcctID))
            {
                ObservableCollection<Arbitrage> arbitrages;
                if (!_arbitrageDic[SelectedAcctID].TryGetValue(SymbolID, out arbitrages))
                {
                    NeedSettleArbitrages = new ObservableCollection<Arbitrage>();
                    _arbitrageDic[SelectedAcctID].Add(SymbolID, NeedSettleArbitrages);
                }
                else
                {
                    // A stored entry that is null is skipped, and the current list stays bound.
                    if (arbitrages != null && NeedSettleArbitrages != arbitrages)
                    {
                        NeedSettleArbitrages = arbitrages;
                    }
                }
            }
            else
            {
                NeedSettleArbitrages = new ObservableCollection<Arbitrage>();
                var dic = new Dictionary<string, ObservableCollection<Arbitrage>>
                              {
                                  { SymbolID, NeedSettleArbitrages }
                              };
                _arbitrageDic.Add(SelectedAcctID, dic);
            }
        }

        /// <summary>
        /// This method is also passed to each new Arbitrage as a callback, so calls can arrive for
        /// lists that are no longer shown; those are ignored. For the current list, TgB is checked
        /// when at least one arbitrage is not AllCompleted. It is unchecked for an empty list or
        /// one where every arbitrage is AllCompleted.
        /// </summary>
        public void ChangeTbStatus(ObservableCollection<Arbitrage> list)
        {
            if (NeedSettleArbitrages != list)
            {
                return;
            }

            this.GetElementByName<ToggleButton>("TgB").IsChecked = list.Count(x => !x.OptStatus.Equals(OptStatus.AllCompleted)) > 0;
        }

        /// <summary>
        /// Starts a new arbitrage of the given side for the selected account, SymbolID, OrderQty
        /// and CurrentPriceInfo. If arbitrage.BuyStkOrFund returns false, nothing is added.
        /// Otherwise the arbitrage joins the current list (the stored list in _arbitrageDic) and
        /// AllArbitrages. The toggle is then refreshed, the marker strip scrolls to its end, and
        /// RefreshView adds the chart marker.
        /// </summary>
        private void BuyStkOrFund(DPFlag dpFlag = DPFlag.Premium)
        {
            var arbitrage = new Arbitrage(dpFlag, SelectedAcctID.InternalAcctId, SymbolID, OrderQty, CurrentPriceInfo, NeedSettleArbitrages, ChangeTbStatus);
            arbitrage.ChangePriceInfo(CurrentPriceInfo);
            if (!arbitrage.BuyStkOrFund())
            {
                return;
            }

            NeedSettleArbitrages.Add(arbitrage);
            AllArbitrages.Add(arbitrage);
            ChangeTbStatus(NeedSettleArbitrages);
            this.GetElementByName<ScrollViewer>("Sv").ScrollToRightEnd();
            RefreshView();
        }

        /// <summary>
        /// The side is not checked. Buying is enabled once an account is selected and SymbolID is
        /// non-empty.
        /// </summary>
        private bool CanBuy(DPFlag dpFlag)
        {
            return SelectedAcctID != null && !string.IsNullOrEmpty(SymbolID);
        }

        /// <summary>
        /// One detail window shared by all DefaultWindow instances. It is created once with
        /// AutoDisposed set to false and reused by every later ShowDetail, which swaps in the
        /// arbitrage to display.
        /// </summary>
        private static ETFArbitrageDetail _arbitrageDetailWindow;

        private void ShowDetail(Arbitrage arbitrage)
        {
            if (_arbitrageDetailWindow == null)
            {
                _arbitrageDetailWindow = new ETFArbitrageDetail { AutoDisposed = false };
            }

            _arbitrageDetailWindow.SetArbitrage(arbitrage);

            _arbitrageDetailWindow.Show(this, false);
            _arbitrageDetailWindow.ChangeSelectedTab();
        }

        /// <summary>
        /// Copies every ETFArbitrageSetting value into the dialog and copies all of them back only
        /// when ShowDialog returns true, so any other result leaves the settings unchanged. After
        /// saving, RefOpportunePoint redraws the alert points using the new thresholds and enable
        /// flags.
        /// </summary>
        private void ShowMoreSetting(ControlCommand cc)
        {
            var win = new MoreSetting();
            {
                win.BuyStockPriceStrategy = ETFArbitrageSetting.BuyStockPriceStrategy;
                win.BuyStockWithdrawInterval = ETFArbitrageSetting.BuyStockWithdrawInterval;
                win.SellStockPriceStrategy = ETFArbitrageSetting.SellStockPriceStrategy;
                win.SellStockWithdrawInterval = ETFArbitrageSetting.SellStockWithdrawInterval;
                win.IsBuyStkAutoFill = ETFArbitrageSetting.IsBuyStkAutoFill;
                win.IsSellStkAutoFill = ETFArbitrageSetting.IsSellStkAutoFill;
                win.BuyFundPriceStrategy = ETFArbitrageSetting.BuyFundPriceStrategy;
                win.BuyFundWithdrawInterval = ETFArbitrageSetting.BuyFundWithdrawInterval;
                win.SellFundPriceStrategy = ETFArbitrageSetting.SellFundPriceStrategy;
                win.SellFundWithdrawInterval = ETFArbitrageSetting.SellFundWithdrawInterval;
                win.IsBuyFundAutoFill = ETFArbitrageSetting.IsBuyFundAutoFill;
                win.IsSellFundAutoFill = ETFArbitrageSetting.IsSellFundAutoFill;
                win.IsDelegationConfirm = ETFArbitrageSetting.IsDelegationConfirm;
                win.PremiumDiff = ETFArbitrageSetting.PremiumDiff;
                win.DiscountDiff = ETFArbitrageSetting.DiscountDiff;
                win.IsEnablePremiumAlert = ETFArbitrageSetting.IsEnablePremiumAlert;
                win.IsEnableDiscountAlert = ETFArbitrageSetting.IsEnableDiscountAlert;
            }

            var dialogResult = win.ShowDialog(this);
            if (dialogResult != true)
            {
                return;
            }

            ETFArbitrageSetting.BuyStockPriceStrategy = win.BuyStockPriceStrategy;
            ETFArbitrageSetting.BuyStockWithdrawInterval = win.BuyStockWithdrawInterval;
            ETFArbitrageSetting.SellStockPriceStrategy = win.SellStockPriceStrategy;
            ETFArbitrageSetting.SellStockWithdrawInterval = win.SellStockWithdrawInterval;
            ETFArbitrageSetting.IsBuyStkAutoFill = win.IsBuyStkAutoFill;
            ETFArbitrageSetting.IsSellStkAutoFill = win.IsSellStkAutoFill;
            ETFArbitrageSetting.BuyFundPriceStrategy = win.BuyFundPriceStrategy;
            ETFArbitrageSetting.BuyFundWithdrawInterval = win.BuyFundWithdrawInterval;
            ETFArbitrageSetting.SellFundPriceStrategy = win.SellFundPriceStrategy;
            ETFArbitrageSetting.SellFundWithdrawInterval = win.SellFundWithdrawInterval;
            ETFArbitrageSetting.IsBuyFundAutoFill = win.IsBuyFundAutoFill;
            ETFArbitrageSetting.IsSellFundAutoFill = win.IsSellFundAutoFill;
            ETFArbitrageSetting.IsDelegationConfirm = win.IsDelegationConfirm;
            ETFArbitrageSetting.PremiumDiff = win.PremiumDiff;
            ETFArbitrageSetting.DiscountDiff = win.DiscountDiff;
            ETFArbitrageSetting.IsEnablePremiumAlert = win.IsEnablePremiumAlert;
            ETFArbitrageSetting.IsEnableDiscountAlert = win.IsEnableDiscountAlert;
            RefOpportunePoint();
        }

        /// <summary>
        /// Rebuilds the alert points from the recorded minute spreads. A minute is marked when its
        /// value is greater than or equal to the threshold. With PremiumDiff at 0.002, minutes at
        /// 0.002 and 0.003 are marked and 0.0015 is not. Each enabled side adds its own points, so
        /// here one minute can carry both a premium and a discount point.
        /// </summary>
        private void RefOpportunePoint()
        {
            OpportunePoints.Clear();
            if (ETFArbitrageSetting.IsEnablePremiumAlert)
            {
                foreach (var item in DictPremiumDiffs)
                {
                    if (item.Value >= ETFArbitrageSetting.PremiumDiff)
                    {
                        OpportunePoints.Add(new OpportuneItem() { OpportuneTime = item.Key, DPFlag = DPFlag.Premium });
                    }
                }
            }

            if (ETFArbitrageSetting.IsEnableDiscountAlert)
            {
                foreach (var item in DictDiscountDiffs)
                {
                    if (item.Value >= ETFArbitrageSetting.DiscountDiff)
                    {
                        OpportunePoints.Add(new OpportuneItem() { OpportuneTime = item.Key, DPFlag = DPFlag.Discount });
                    }
                }
            }
            // The secondary chart is redrawn even when neither side is enabled; it then shows no
            // alert points.
            this.SecondaryChartHost.OnRender();

        }
        /// <summary>
        /// Puts both the buy and sell fund sides into strategy mode with the same strategy and
        /// shows its DisplayName in both fields. It then pushes CurrentPriceInfo to every current
        /// arbitrage. GetGlobalConst has to find the strategy, because its DisplayName is read
        /// directly.
        /// </summary>
        public void ChangeFundPriceStrategy(string priceStrategy)
        {
            CurrentPriceInfo.BuyFundPriceStrategy = priceStrategy;
            CurrentPriceInfo.SellFundPriceStrategy = priceStrategy;
            var displayName = GlobalConst.GetGlobalConst("PriceStrategy", priceStrategy).DisplayName;
            BuyFundPriceString = displayName;
            SellFundPriceString = displayName;
            CurrentPriceInfo.IsBuyPrice = false;
            CurrentPriceInfo.IsSellPrice = false;
            foreach (var arbitrage in this.NeedSettleArbitrages)
            {
                arbitrage.ChangePriceInfo(CurrentPriceInfo);
            }
        }

        /// <summary>
        /// Sets one fixed price for both fund sides. For example, 2.5 writes BuyFundPrice and
        /// SellFundPrice as 2.5 and shows "2.5" in both fields; CurrentPriceInfo then goes to every
        /// current arbitrage.
        /// </summary>
        public void ChangeFundPrice(double price)
        {
            CurrentPriceInfo.BuyFundPrice = price;
            CurrentPriceInfo.SellFundPrice = price;
            BuyFundPriceString = price.ToString();
            SellFundPriceString = price.ToString();
            CurrentPriceInfo.IsBuyPrice = true;
            CurrentPriceInfo.IsSellPrice = true;
            foreach (var arbitrage in this.NeedSettleArbitrages)
            {
                arbitrage.ChangePriceInfo(CurrentPriceInfo);
            }
        }
        #endregion

        /// <summary>
        /// Tears down in this order: detach the quote and marker events; save today's operation
        /// records and alert points to the local database; store the current SymbolID in the config
        /// for the next start; dispose the chart proxies and the timer; clear the static
        /// _priceInfos; and unsubscribe the constituents. A database failure is logged and reported
        /// but does not stop the remaining steps.
        /// </summary>
        public override void OnDispose()
        {
            QuotationCenter.QuotCenter.MarketStatusChangedEvent -= this.QuotCenter_MarketStatusChangedEvent;
            if (ArbitragingPoints != null)
            {
                ArbitragingPoints.CollectionChanged -= ArbitragingPoints_CollectionChanged;
            }

            #region 操作记录保存到本地
            try
            {
                using (DBConnection connection = GlobalInfo.ConnectionPool.GetConnection())
                {
                    foreach (OperatingRecord operatingRecord in OperatingList)
                    {
                        // InsertOrUpdate gets the same field values for the insert and for the
                        // update, so each record is written whether or not the table already holds
                        // it.
                        OPERATINGRECORD.Records.InsertOrUpdate(() => new OPERATINGRECORD()
                        {
                            ArbitrageNo = operatingRecord.ArbitrageNo,
                            CodeInfo = operatingRecord.CodeInfo,
                            Operating = operatingRecord.Operating,
                            OptTime = operatingRecord.OptTime,
                            InternalAccountID = operatingRecord.InternalAccountID,
                            AccountID = operatingRecord.AccountID
                        }, x => new OPERATINGRECORD()
                        {
                            ArbitrageNo = operatingRecord.ArbitrageNo,
                            CodeInfo = operatingRecord.CodeInfo,
                            Operating = operatingRecord.Operating,
                            OptTime = operatingRecord.OptTime,
                            InternalAccountID = operatingRecord.InternalAccountID,
                            AccountID = operatingRecord.AccountID
                        });
                    }
                    // The alert table is emptied and refilled from OpportunePoints. Premium is
                    // stored as 0 and any other flag as 1.
                    OPPORTUNE.Records.Delete();
                    foreach (OpportuneItem opportuneItem in OpportunePoints)
                    {
                        OPPORTUNE.Records.Insert(() => new OPPORTUNE() { OpportuneTime = opportuneItem.OpportuneTime, DPFlag = opportuneItem.DPFlag == DPFlag.Premium ? 0 : 1 });
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.PlatformProxy.LogErrMsg("无法将当天操作信息记录到数据库:{0}", ex.ToString());
                MessageBox.Show("无法记录当前已操作信息！");
            }
            #endregion

            GlobalInfo.Config.SymbolID = SymbolID;
            GlobalInfo.Config.Save();
            FundChartProxy.Dispose();
            IOPVChartProxy.Dispose();
            PremiumChartProxy.Dispose();
            DiscountChartProxy.Dispose();
            GlobalInfo.MainWindowInstance = null;
            // Clearing the static store drops the per-symbol price choices for windows opened
            // later.
            _priceInfos.Clear();
            DisposeTimer();
            // IsDisposed keeps the unsubscribe and dispose from running through a proxy that is
            // already disposed.
            if (!_subscribeProxy.IsDisposed)
            {
                _subscribeProxy.UnSubscribe(_symbols);
                _subscribeProxy.Dispose();
            }

            base.OnDispose();
        }

        #region 图表
        /// <summary>
        /// A static flag set after the first Initialize completes, so later windows reuse the
        /// restored arbitrages instead of querying the server again.
        /// </summary>
        private static bool _isInit;
        #region 图表数据源依赖属性
        /// <summary>
        /// 标识 MyXAxisBar 依赖属性。
        /// </summary>
        public static readonly DependencyProperty MyXAxisBarProperty =
            DependencyProperty.Register("MyXAxisBar", typeof(XAxisBar), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        public XAxisBar MyXAxisBar
        {
            get { return (XAxisBar)this.GetValue(MyXAxisBarProperty); }
            set { this.SetValue(MyXAxisBarProperty, value); }
        }
        /// <summary>
        /// 标识 MainDataSource 依赖属性。
        /// </summary>
        public static readonly DependencyProperty MainDataSourceProperty =
            DependencyProperty.Register("MainDataSource", typeof(ChartData), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 SecondaryDataSource 依赖属性。
        /// </summary>
        public static readonly DependencyProperty SecondaryDataSourceProperty =
            DependencyProperty.Register("SecondaryDataSource", typeof(ChartData), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 FundBrush 依赖属性。
        /// </summary>
        public static readonly DependencyProperty FundBrushProperty =
            DependencyProperty.Register("FundBrush", typeof(Brush), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(Brushes.Yellow, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 IOPVBrush 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IOPVBrushProperty =
            DependencyProperty.Register("IOPVBrush", typeof(Brush), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 PremiumBrush 依赖属性。
        /// </summary>
        public static readonly DependencyProperty PremiumBrushProperty =
            DependencyProperty.Register("PremiumBrush", typeof(Brush), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(Brushes.LightBlue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 DiscountBrush 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DiscountBrushProperty =
            DependencyProperty.Register("DiscountBrush", typeof(Brush), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(Brushes.Lime, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 FundText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty FundTextProperty =
            DependencyProperty.Register("FundText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 IOPVText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IOPVTextProperty =
            DependencyProperty.Register("IOPVText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 FundCurrentText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty FundCurrentTextProperty =
            DependencyProperty.Register("FundCurrentText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 IOPVCurrentText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty IOPVCurrentTextProperty =
            DependencyProperty.Register("IOPVCurrentText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 CurrentTime 依赖属性。
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty =
            DependencyProperty.Register("CurrentTime", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 PremiumText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty PremiumTextProperty =
            DependencyProperty.Register("PremiumText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 DiscountText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DiscountTextProperty =
            DependencyProperty.Register("DiscountText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// 标识 PremiumCurrentText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty PremiumCurrentTextProperty =
            DependencyProperty.Register("PremiumCurrentText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 DiscountCurrentText 依赖属性。
        /// </summary>
        public static readonly DependencyProperty DiscountCurrentTextProperty =
            DependencyProperty.Register("DiscountCurrentText", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// 标识 FundName 依赖属性。
        /// </summary>
        public static readonly DependencyProperty FundNameProperty =
            DependencyProperty.Register("FundName", typeof(string), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// Serialises the fund and IOPV refreshes, which both rebuild main chart data, while
        /// SecLockObj does the same for TimerElapsed. Both locks are static and shared by all
        /// windows.
        /// </summary>
        private static object LockObj = new object(); //溢价折价代码块锁  
        private static object SecLockObj = new object();
        /// <summary>
        /// 标识 ArbitragingPoints 依赖属性。
        /// </summary>
        public static readonly DependencyProperty ArbitragingPointsProperty =
            DependencyProperty.Register("ArbitragingPoints", typeof(ArbitragingPoints), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(new ArbitragingPoints(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, ControlBase.DefaultPropertyChangedCallback));


        /// <summary>
        /// 标识 OpportunePoints 依赖属性。
        /// </summary>
        public static readonly DependencyProperty OpportunePointsProperty =
            DependencyProperty.Register("OpportunePoints", typeof(OpportunePoints), typeof(DefaultWindow),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        #endregion



        #region 成员对象

        /// <summary>
        /// The per-second timer that SetTimer creates once premium history has loaded. DisposeTimer
        /// and TimerElapsed set it to null when they stop it.
        /// </summary>
        private System.Timers.Timer PremiumDiscountTimer;
        private ETFSymbol _etfSymbol;
        private SymbolBase _fundSymbol;
        /// <summary>
        /// The constituent stock symbols currently subscribed, kept so the same list can be
        /// unsubscribed on a symbol change or on dispose.
        /// </summary>
        private List<SymbolBase> _symbols = new List<SymbolBase>();
        private ChartHost MainChartHost;
        private ChartHost SecondaryChartHost;
        /// <summary>
        /// "F" followed by the fund's decimal count, set by SetChartSymbolInfo. Before that it is
        /// null, and prices use the general format.
        /// </summary>
        private string priceFormat;
        private LineData FundData;
        private LineData IOPVData;
        private LineData PremiumData;
        private LineData DiscountData;
        /// <summary>
        /// Quote feeds for the fund, IOPV, premium and discount series. Each raises OnRefresh,
        /// handled below, and each gets its symbol in SetChartSymbolInfo.
        /// </summary>
        ChartProxy FundChartProxy = new ChartProxy();
        ChartProxy IOPVChartProxy = new ChartProxy();
        ChartProxy PremiumChartProxy = new ChartProxy();
        ChartProxy DiscountChartProxy = new ChartProxy();
        /// <summary>
        /// Per-minute premium and discount spreads keyed by the minute's time. They feed the
        /// secondary chart lines and the alert points.
        /// </summary>
        private Dictionary<DateTime, double> DictPremiumDiffs = new Dictionary<DateTime, double>();
        private Dictionary<DateTime, double> DictDiscountDiffs = new Dictionary<DateTime, double>();
        /// <summary>
        /// The latest minute TimerElapsed has processed. It starts at construction time and only
        /// moves forward.
        /// </summary>
        DateTime NowTime = DateTime.Now;
        #endregion

        #region 图表相关
        /// <summary>
        /// Needs the XAML loaded, because it fetches mainChart, secondaryChart and xaxisBar by
        /// name. The main chart holds the fund and IOPV lines, and the secondary chart the premium
        /// and discount lines, both with 3 decimals. It also attaches the marker collection, proxy
        /// refresh and market status handlers.
        /// </summary>
        private void InitChartBaseInfo()
        {
            MainChartHost = this.GetElementByName<ChartHost>("mainChart");
            this.GetElementByName<Grid>("buttonGroup");
            MainChartHost.MouseMove += this.ChartHost_MouseMove;


            FundData = new LineData();
            FundData.Brush = FundBrush;
            IOPVData = new LineData();
            IOPVData.Brush = IOPVBrush;
            MainDataSource = new ChartData();
            MainDataSource.Decimal = 3;
            MainDataSource.Datas.Add(FundData);
            MainDataSource.Datas.Add(IOPVData);

            // 次图表
            SecondaryChartHost = this.GetElementByName<ChartHost>("secondaryChart");
            SecondaryChartHost.MouseMove += this.ChartHost_MouseMove;
            PremiumData = new LineData();
            DiscountData = new LineData();
            SecondaryDataSource = new ChartData();
            SecondaryDataSource.Decimal = 3;
            SecondaryDataSource.Datas.Add(PremiumData);
            SecondaryDataSource.Datas.Add(DiscountData);

            MyXAxisBar = this.GetElementByName<XAxisBar>("xaxisBar");
            // The metadata default of ArbitragingPoints is one collection shared by every window,
            // so this branch is skipped unless the value was set to null. OpportunePoints defaults
            // to null and gets a new collection below.
            if (ArbitragingPoints == null)
            {
                ArbitragingPoints = new ArbitragingPoints();
            }
            ArbitragingPoints.CollectionChanged += this.ArbitragingPoints_CollectionChanged;
            if (OpportunePoints == null)
            {
                OpportunePoints = new OpportunePoints();
            }
            OpportunePoints.CollectionChanged += this.OpportunePoints_CollectionChanged;



            FundChartProxy.OnRefresh += this.FundChartProxy_OnRefresh;
            IOPVChartProxy.OnRefresh += this.IOPVChartProxy_OnRefresh;
            PremiumChartProxy.OnRefresh += this.PremiumChartProxy_OnRefresh;
            DiscountChartProxy.OnRefresh += this.DiscountChartProxy_OnRefresh;

            QuotationCenter.QuotCenter.MarketStatusChangedEvent += this.QuotCenter_MarketStatusChangedEvent;

        }
        /// <summary>
        /// Replaces any running timer with a new 1000 ms repeating System.Timers.Timer. Its Elapsed
        /// event fires on a thread-pool thread, which is why PremiumDiscountTimer_Elapsed hands the
        /// work to the dispatcher.
        /// </summary>
        private void SetTimer()
        {
            if (PremiumDiscountTimer != null)
            {
                PremiumDiscountTimer.Dispose();
                PremiumDiscountTimer = null;
            }
            PremiumDiscountTimer = new System.Timers.Timer(1000); //实例化Timer类，设置间隔时间（ 1000 毫秒，执行一次 ）
            PremiumDiscountTimer.AutoReset = true; //自动重记
            PremiumDiscountTimer.Elapsed += this.PremiumDiscountTimer_Elapsed; //到达时间的时候执行事件
            PremiumDiscountTimer.Start(); //启动定时器
        }

        /// <summary>
        /// Disposing the timer stops further ticks. With no timer, the method only sets the field
        /// to null again.
        /// </summary>
        private void DisposeTimer()
        {
            if (PremiumDiscountTimer != null)
            {
                PremiumDiscountTimer.Dispose();
            }

            PremiumDiscountTimer = null;
        }
        /// <summary>
        /// Runs on the dispatcher. Chart data is cleared when the fund proxy has no symbol yet, or
        /// when this event reports the fund's own market as Closed. Status changes of other markets
        /// are ignored.
        /// </summary>
        private void QuotCenter_MarketStatusChangedEvent(object sender, MarketStatusChangedArgs e)
        {
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                //休市要清除数据
                if (FundChartProxy.Symbol == null || (FundChartProxy.Symbol.Market == e.Market && e.Market.Status == MarketStatus.Closed))
                {
                    ClearChartData();
                }
            }));
        }

        /// <summary>
        /// With no ETF symbol, nothing is reset. Otherwise old data is cleared before the proxies
        /// get the new symbols, so the following refreshes find empty spread dictionaries and load
        /// history again.
        /// </summary>
        private void ChangedSymbol()
        {
            if (_etfSymbol == null)
            {
                return;
            }

            ClearChartData();
            SetChartSymbolInfo();
        }

        /// <summary>
        /// Stops the timer first, then empties all four lines and both spread dictionaries,
        /// redraws, and removes every marker and readout. The empty dictionaries are what let
        /// PremiumChartProxy_OnRefresh and DiscountChartProxy_OnRefresh load history once more, and
        /// the premium load restarts the timer.
        /// </summary>
        private void ClearChartData()
        {
            DisposeTimer();
            FundData.Datas.Clear();
            IOPVData.Datas.Clear();
            PremiumData.Datas.Clear();
            DiscountData.Datas.Clear();
            DictPremiumDiffs.Clear();
            DictDiscountDiffs.Clear();
            RefreshChart();
            OpportunePoints.Clear();
            ArbitragingPoints.Clear();
            IOPVText = "";
            IOPVCurrentText = "";
            PremiumCurrentText = "";
            PremiumText = "";
            DiscountCurrentText = "";
            DiscountText = "";

            MainChartHost.OnRender();
        }

        /// <summary>
        /// Each proxy gets a symbol only when the lookup succeeds; a missing symbol leaves that
        /// proxy on its previous one. The IOPV, premium and discount series are the ETF's
        /// ServerCode with "I", "A" and "R" appended. For a fund with Decimal 3, priceFormat
        /// becomes "F3", and 2.4567 shows as "2.457".
        /// </summary>
        private void SetChartSymbolInfo()
        {
            var fundSymbol = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.TargetCode);
            if (fundSymbol != null)
            {
                FundChartProxy.SetSymbol(fundSymbol);
                FundName = fundSymbol.Name + ":";
                priceFormat = "F" + fundSymbol.Decimal;
            }
            var iopv = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.ServerCode + "I");
            if (iopv != null)
            {
                IOPVChartProxy.SetSymbol(iopv);
            }

            var premiumSymbol = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.ServerCode + "A");
            if (premiumSymbol != null)
            {
                PremiumChartProxy.SetSymbol(premiumSymbol);
            }
            var discountSymbol = QuotationCenter.QuotCenter.GetSymbol(_etfSymbol.ServerCode + "R");
            if (discountSymbol != null)
            {
                DiscountChartProxy.SetSymbol(discountSymbol);
            }
        }

        /// <summary>
        /// 主图表数据源
        /// </summary>
        public ChartData MainDataSource
        {
            get
            {
                return (ChartData)this.GetValue(MainDataSourceProperty);
            }
            set
            {
                this.SetValue(MainDataSourceProperty, value);
            }
        }

        /// <summary>
        /// 副图表数据源
        /// </summary>
        public ChartData SecondaryDataSource
        {
            get
            {
                return (ChartData)this.GetValue(SecondaryDataSourceProperty);
            }
            set
            {
                this.SetValue(SecondaryDataSourceProperty, value);
            }
        }

        /// <summary>
        /// 基金画刷 
        /// </summary>
        public Brush FundBrush
        {
            get
            {
                return (Brush)this.GetValue(FundBrushProperty);
            }
            set
            {
                this.SetValue(FundBrushProperty, value);
            }
        }
        /// <summary>
        /// IOPV画刷
        /// </summary>
        public Brush IOPVBrush
        {
            get
            {
                return (Brush)this.GetValue(IOPVBrushProperty);
            }
            set
            {
                this.SetValue(IOPVBrushProperty, value);
            }
        }
        /// <summary>
        /// 溢价画刷
        /// </summary>
        public Brush PremiumBrush
        {
            get
            {
                return (Brush)this.GetValue(PremiumBrushProperty);
            }
            set
            {
                this.SetValue(PremiumBrushProperty, value);
            }
        }

        /// <summary>
        /// 折价画刷
        /// </summary>
        public Brush DiscountBrush
        {
            get
            {
                return (Brush)this.GetValue(DiscountBrushProperty);
            }
            set
            {
                this.SetValue(DiscountBrushProperty, value);
            }
        }

        /// <summary>
        /// 基金文本
        /// </summary>
        public string FundText
        {
            get
            {
                return (string)this.GetValue(FundTextProperty);
            }
            set
            {
                this.SetValue(FundTextProperty, value);
            }
        }

        /// <summary>
        /// IOPV文本
        /// </summary>
        public string IOPVText
        {
            get
            {
                return (string)this.GetValue(IOPVTextProperty);
            }
            set
            {
                this.SetValue(IOPVTextProperty, value);
            }
        }

        /// <summary>
        /// 基金现文本
        /// </summary>
        public string FundCurrentText
        {
            get
            {
                return (string)this.GetValue(FundCurrentTextProperty);
            }
            set
            {
                this.SetValue(FundCurrentTextProperty, value);
            }
        }

        /// <summary>
        /// IOPV现文本
        /// </summary>
        public string IOPVCurrentText
        {
            get
            {
                return (string)this.GetValue(IOPVCurrentTextProperty);
            }
            set
            {
                this.SetValue(IOPVCurrentTextProperty, value);
            }
        }

        /// <summary>
        /// 当前时间
        /// </summary>
        public string CurrentTime
        {
            get
            {
                return (string)this.GetValue(CurrentTimeProperty);
            }
            set
            {
                this.SetValue(CurrentTimeProperty, value);
            }
        }

        /// <summary>
        /// 溢价文本
        /// </summary>
        public string PremiumText
        {
            get
            {
                return (string)this.GetValue(PremiumTextProperty);
            }
            set
            {
                this.SetValue(PremiumTextProperty, value);
            }
        }

        /// <summary>
        /// 折价文本
        /// </summary>
        public string DiscountText
        {
            get
            {
                return (string)this.GetValue(DiscountTextProperty);
            }
            set
            {
                this.SetValue(DiscountTextProperty, value);
            }
        }

        /// <summary>
        /// 溢价现文本
        /// </summary>
        public string PremiumCurrentText
        {
            get
            {
                return (string)this.GetValue(PremiumCurrentTextProperty);
            }
            set
            {
                this.SetValue(PremiumCurrentTextProperty, value);
            }
        }

        /// <summary>
        /// 折价现文本
        /// </summary>
        public string DiscountCurrentText
        {
            get
            {
                return (string)this.GetValue(DiscountCurrentTextProperty);
            }
            set
            {
                this.SetValue(DiscountCurrentTextProperty, value);
            }
        }

        /// <summary>
        /// 基金名称
        /// </summary>
        public string FundName
        {
            get
            {
                return (string)this.GetValue(FundNameProperty);
            }
            set
            {
                this.SetValue(FundNameProperty, value);
            }
        }


        /// <summary>
        /// 基金行情更新
        /// </summary>
        private void FundChartProxy_OnRefresh()
        {
            // Marshals to the dispatcher and, under LockObj, rebuilds the whole fund line on each
            // refresh. MainDataSource gets the fund's DayClosePrice as its base, with 3 decimals.
            // RefreshView then repositions the markers, and the last value becomes
            // FundCurrentText.
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (LockObj)
                {
                    FundData.Datas.Clear();
                    // The day open goes at index 0, ahead of the minute closes, so index i + 1 is
                    // minute i, as on the chart and in the mouse readout.
                    FundData.Datas.Add(FundChartProxy.DayOpenPrice);
                    for (int i = 0; i < FundChartProxy.DataSource.Count; i++)
                    {
                        FundData.Datas.Add(FundChartProxy.DataSource[i].ClosePrice);
                    }
                    MainDataSource.InitBaseData(FundChartProxy.DayClosePrice, 3);
                    RefreshView();
                    if (FundData.Datas.Count > 0)
                    {
                        FundCurrentText = FundData.Datas[FundData.Datas.Count - 1].ToString(priceFormat);
                    }
                }
            }));
        }

        /// <summary>
        /// IOPV行情更新
        /// </summary>
        private void IOPVChartProxy_OnRefresh()
        {
            // The first IOPV close is added twice, giving the line a leading slot like the day
            // open on the fund line. Closes [1.001, 1.002] become [1.001, 1.001, 1.002]. The base
            // stays the fund's DayClosePrice, so both lines share one scale. With no IOPV data the
            // line stays empty and IOPVCurrentText keeps its old text.
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (LockObj)
                {
                    IOPVData.Datas.Clear();
                    if (IOPVChartProxy.DataSource.Count > 0)
                    {
                        IOPVData.Datas.Add(IOPVChartProxy.DataSource[0].ClosePrice);
                    }
                    for (int i = 0; i < IOPVChartProxy.DataSource.Count; i++)
                    {
                        IOPVData.Datas.Add(IOPVChartProxy.DataSource[i].ClosePrice);
                    }
                    MainDataSource.InitBaseData(FundChartProxy.DayClosePrice, 3);
                    if (IOPVData.Datas.Count > 0)
                    {
                        IOPVCurrentText = IOPVData.Datas[IOPVData.Datas.Count - 1].ToString("F6");
                    }

                    RefreshView();
                }
            }));
        }

        /// <summary>
        /// First adds a marker for each arbitrage in the current list whose ArbitrageNo is not yet
        /// among the markers. It reuses the arbitrage's own ArbitragingItem when there is one and
        /// attaches the click handler when the marker is added. Then every marker gets a chart
        /// price: discount markers from the fund proxy, all others from the IOPV proxy. The price
        /// is taken from the bar with the trade's hour and minute, else the latest bar, else 0. A
        /// trade at 10:31:45 matches the 10:31 bar.
        /// </summary>
        private void RefreshView()
        {
            if (NeedSettleArbitrages != null)
            {
                foreach (Arbitrage arbitrage in NeedSettleArbitrages)
                {
                    if (!ArbitragingPoints.Select(x => x.ArbitrageNo).Contains(arbitrage.ArbitrageNo))
                    {
                        var arbitragingItem = (arbitrage.ArbitragingItem != null) ? arbitrage.ArbitragingItem : new ArbitragingItem();
                        arbitragingItem.TradeTime = arbitrage.OrderTime;
                        arbitragingItem.DPFlag = arbitrage.DPFlag;
                        arbitragingItem.ArbitrageNo = arbitrage.ArbitrageNo;
                        arbitragingItem.OptStatus = arbitrage.OptStatus;
                        // Price is reset to 0 here and filled in from the chart data in the loop
                        // below.
                        arbitragingItem.Price = 0;
                        arbitragingItem.Profit = arbitrage.RealTimeEarningsPrice; //预计收益
                        arbitragingItem.EstimatesRealTimeEarnings = arbitrage.EstimatesRealTimeEarnings;// 預估收益
                        arbitragingItem.Cost = arbitrage.Cost;
                        arbitragingItem.Arbitrage = arbitrage;
                        arbitragingItem.Click += this.arbitragingItem_Click;
                        ArbitragingPoints.Add(arbitragingItem);
                    }
                }

                foreach (var nextPoint in ArbitragingPoints)
                {
                    ChartProxy chartProxy;
                    if (nextPoint.DPFlag == DPFlag.Discount)
                    {
                        chartProxy = FundChartProxy;
                    }
                    else
                    {
                        chartProxy = IOPVChartProxy;
                    }

                    double price = 0;
                    lock (((System.Collections.ICollection)chartProxy.DataSource).SyncRoot)
                    {
                        ChartItem chartItem = chartProxy.DataSource.FirstOrDefault(x => x.OccurTime.Hour == nextPoint.TradeTime.Hour && x.OccurTime.Minute == nextPoint.TradeTime.Minute);
                        if (chartItem != null)
                        {
                            price = chartItem.ClosePrice;
                        }
                        else
                        {
                            var lastItem = chartProxy.DataSource.LastOrDefault();
                            if (lastItem != null)
                            {
                                price = lastItem.ClosePrice;
                            }
                        }
                    }

                    nextPoint.Price = price;
                }
            }

            MainChartHost.OnRender();
        }

        /// <summary>
        /// 套利点有改动时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ArbitragingPoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any added or removed marker redraws the main chart.
            MainChartHost.OnRender();
        }
        /// <summary>
        /// 溢价更新
        /// </summary>
        private void PremiumChartProxy_OnRefresh()
        {
            // Loads premium history only while DictPremiumDiffs is empty; after that, refreshes
            // return at once and TimerElapsed keeps the current minute up to date. Times repeated
            // in GetHighPriceDataSource keep the last price. Loading history is what starts the
            // per-second timer, and the secondary chart is then redrawn.
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DictPremiumDiffs != null && DictPremiumDiffs.Count > 0)
                {
                    return;
                }
                List<Chart.MinuteData> priceList = PremiumChartProxy.GetHighPriceDataSource();
                for (int i = 0; i < priceList.Count; i++)
                {
                    var md = priceList[i];
                    if (DictPremiumDiffs.Keys.Contains(md.Time))
                        DictPremiumDiffs[md.Time] = md.Price;
                    else
                        DictPremiumDiffs.Add(md.Time, md.Price);
                }
                SetTimer();

                RefreshChart();
            }));

        }

        /// <summary>
        /// 折价更新
        /// </summary>
        private void DiscountChartProxy_OnRefresh()
        {
            // The same one-time history load for the discount side, but this one does not start
            // the timer. The discount line stays empty until this load has filled the dictionary.
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (DictDiscountDiffs != null && DictDiscountDiffs.Count > 0)
                {
                    return;
                }
                List<Chart.MinuteData> priceList = DiscountChartProxy.GetHighPriceDataSource();
                if (DictDiscountDiffs == null)
                {
                    DictDiscountDiffs = new Dictionary<DateTime, double>();
                }
                DictDiscountDiffs.Clear();
                foreach (var item in priceList)
                {
                    if (DictDiscountDiffs.Keys.Contains(item.Time))
                        DictDiscountDiffs[item.Time] = item.Price;
                    else
                        DictDiscountDiffs.Add(item.Time, item.Price);
                }
                RefreshChart();
            }));
        }


        /// <summary>
        /// Elapsed runs on a thread-pool thread, so TimerElapsed is queued to the dispatcher before
        /// it touches chart data and bound properties.
        /// </summary>
        private void PremiumDiscountTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                TimerElapsed();
            }));

        }
        /// <summary>
        /// Each tick records the spreads for the current minute and raises alerts. The market clock
        /// is truncated to the minute, and NowTime only moves forward: 10:30:59 becomes 10:30:00,
        /// and a later reading of 10:29 leaves NowTime at 10:30. Every tick in the same minute
        /// overwrites that minute's value, so the last tick's value stays. Exceptions are logged,
        /// and the timer keeps running.
        /// </summary>
        private void TimerElapsed()
        {
            try
            {
                lock (SecLockObj)
                {
                    // Ticks that arrive for a timer that is no longer enabled do nothing.
                    if (!PremiumDiscountTimer.Enabled)
                    {
                        return;
                    }
                    DateTime now = PremiumChartProxy.Symbol.Market.Now;
                    now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                    if (now > NowTime)
                    {
                        NowTime = now;
                    }
                    // && binds tighter than ||, so a tick is skipped when NowTime is before
                    // MarketTimes[0], or after MarketTimes[1] up to and including MarketTimes[2].
                    // No spread is recorded for those minutes.
                    if (NowTime < PremiumChartProxy.MarketTimes[0] || NowTime > PremiumChartProxy.MarketTimes[1] && NowTime <= PremiumChartProxy.MarketTimes[2])
                    {
                        return;
                    }

                    // Once past LastTime, the timer is stopped and disposed, and the spreads are
                    // not updated again until SetTimer runs.
                    if (NowTime > PremiumChartProxy.LastTime)
                    {
                        //到最后时间停止定时器
                        PremiumDiscountTimer.Stop();
                        PremiumDiscountTimer.Dispose();
                        PremiumDiscountTimer = null;
                        return;
                    }

                    if (DictPremiumDiffs != null)
                    {
                        double premiumDiff = CalcPremiumDiff();

                        if (DictPremiumDiffs.Keys.Contains(NowTime))
                        {
                            DictPremiumDiffs[NowTime] = premiumDiff;
                        }
                        else
                        {
                            DictPremiumDiffs.Add(NowTime, premiumDiff);
                        }
                    }

                    // Discount minutes are added only once its history is loaded, which happens
                    // while the dictionary is still empty.
                    if (DictDiscountDiffs != null && DictDiscountDiffs.Count > 0)
                    {
                        double discountDiff = CalcDiscountDiff();
                        if (DictDiscountDiffs.Keys.Contains(NowTime))
                        {
                            DictDiscountDiffs[NowTime] = discountDiff;
                        }
                        else
                        {
                            DictDiscountDiffs.Add(NowTime, discountDiff);
                        }
                    }


                    // A minute whose spread is strictly above the threshold gets a point, unless a
                    // point already exists at that hour and minute for either side. A minute
                    // therefore gets one point here, from whichever side adds it first, and
                    // premium is checked before discount on each tick. With PremiumDiff at 0.002,
                    // a value of exactly 0.002 is not marked.
                    if (ETFArbitrageSetting.IsEnablePremiumAlert && DictPremiumDiffs != null)
                    {
                        foreach (var nextItem in DictPremiumDiffs)
                        {
                            if (nextItem.Value > ETFArbitrageSetting.PremiumDiff)
                            {
                                if (!OpportunePoints.Any(x => x.OpportuneTime.Hour == nextItem.Key.Hour && x.OpportuneTime.Minute == nextItem.Key.Minute))
                                {
                                    OpportunePoints.Add(new OpportuneItem() { OpportuneTime = nextItem.Key, DPFlag = DPFlag.Premium });
                                }
                            }
                        }
                    }

                    if (ETFArbitrageSetting.IsEnableDiscountAlert && DictDiscountDiffs != null)
                    {
                        foreach (var nextItem in DictDiscountDiffs)
                        {
                            if (nextItem.Value > ETFArbitrageSetting.DiscountDiff)
                            {
                                if (!OpportunePoints.Any(x => x.OpportuneTime.Hour == nextItem.Key.Hour && x.OpportuneTime.Minute == nextItem.Key.Minute))
                                {
                                    OpportunePoints.Add(new OpportuneItem() { OpportuneTime = nextItem.Key, DPFlag = DPFlag.Discount });
                                }
                            }
                        }
                    }

                    RefreshChart();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.PlatformProxy.LogErrMsg(ex);
            }
        }


        /// <summary>
        /// 刷新副图表显示数据
        /// </summary>
        private void RefreshChart()
        {
            #region 溢价图表显示
            // Rebuilds both secondary lines from the spread dictionaries in enumeration order,
            // duplicating the first value as a leading slot to line up with the main chart.
            // Minutes at 0.001, 0.002 and 0.004 become 0.001, 0.001, 0.002, 0.004, and
            // PremiumCurrentText shows 0.004000. An empty dictionary leaves its line empty and its
            // current text unchanged. The base is 0, with 3 decimals.
            PremiumData.Datas.Clear();
            DiscountData.Datas.Clear();
            if (DictPremiumDiffs != null && DictPremiumDiffs.Count > 0)
            {
                foreach (var item in DictPremiumDiffs)
                {
                    PremiumData.Datas.Add(item.Value);
                }
                PremiumData.Datas.Insert(0, PremiumData.Datas[0]);
                SecondaryDataSource.InitBaseData(0, 3);
                SecondaryChartHost.OnRender();
                if (PremiumData.Datas.Count > 0)
                {
                    PremiumCurrentText = PremiumData.Datas[PremiumData.Datas.Count - 1].ToString("F6");
                }
            }
            #endregion

            #region 折价图表显示

            if (DictDiscountDiffs != null && DictDiscountDiffs.Count > 0)
            {
                foreach (var item in DictDiscountDiffs)
                {
                    DiscountData.Datas.Add(item.Value);
                }
                DiscountData.Datas.Insert(0, DiscountData.Datas[0]);
                SecondaryDataSource.InitBaseData(0, 3);
                SecondaryChartHost.OnRender();
                if (DiscountData.Datas.Count > 0)
                {
                    DiscountCurrentText = DiscountData.Datas[DiscountData.Datas.Count - 1].ToString("F6");
                }
            }

            #endregion
        }

        /// <summary>
        /// 计算溢价差异
        /// </summary>
        /// <returns></returns>
        private double CalcPremiumDiff()
        {
            // Constituents whose ReplaceFlag is '0' or '1' are priced for their ExecuteQty through
            // GetStrategyPrice with 'B'. Every other constituent adds its ApplyCashReplaceAmt
            // instead. EstimateSettlementCashAmt is added, and the total is divided by
            // CreationRedemptionUnit. The fund is priced with 'S' for one unit and divided
            // likewise, and the result is fund minus basket. For example, 2,405,000 over a unit of
            // 1,000,000 gives 2.405, and 2,410,000 gives 2.41, so the result is 0.005.
            double stkValue = 0;
            double fundValue = 0;
            var now = PremiumChartProxy.Symbol.Market.Now;
            foreach (var constituent in _etfSymbol.Constituents)
            {
                var stock = QuotationCenter.QuotCenter.GetSymbol(constituent.ExchID + constituent.StkID);
                if (constituent.ReplaceFlag != '0'
                     && constituent.ReplaceFlag != '1')
                {
                    stkValue += constituent.ApplyCashReplaceAmt;
                    continue;
                }

                stkValue += OrderPrice.GetStrategyPrice(stock, "AT", 'B', (long)constituent.ExecuteQty, 0).Item2.Value;
            }

            stkValue += _etfSymbol.EstimateSettlementCashAmt;
            stkValue /= _etfSymbol.CreationRedemptionUnit;

            fundValue = OrderPrice.GetStrategyPrice(_fundSymbol, "AT", 'S', _etfSymbol.CreationRedemptionUnit, 0).Item2.Value / _etfSymbol.CreationRedemptionUnit;

            return fundValue - stkValue;
        }

        /// <summary>
        /// 计算折价差异
        /// </summary>
        /// <returns></returns>
        private double CalcDiscountDiff()
        {
            // Mirrors CalcPremiumDiff with the sides swapped: stocks are priced with 'S' and the
            // fund with 'B', and cash-substituted constituents add RedemptionCashReplaceAmt. The
            // result is basket per unit minus fund per unit, so a basket of 2.415 and a fund of
            // 2.41 give 0.005.
            double stkValue = 0;
            foreach (var constituent in _etfSymbol.Constituents)
            {
                var stock = QuotationCenter.QuotCenter.GetSymbol(constituent.ExchID + constituent.StkID);
                if (constituent.ReplaceFlag != '0' && constituent.ReplaceFlag != '1')
                {
                    stkValue += constituent.RedemptionCashReplaceAmt;
                    continue;
                }

                stkValue += OrderPrice.GetStrategyPrice(stock, "AT", 'S', (long)constituent.ExecuteQty, 0).Item2.Value;
            }

            stkValue += _etfSymbol.EstimateSettlementCashAmt;
            stkValue /= _etfSymbol.CreationRedemptionUnit;

            double fundValue = OrderPrice.GetStrategyPrice(_fundSymbol, "AT", 'B', _etfSymbol.CreationRedemptionUnit, 0).Item2.Value / _etfSymbol.CreationRedemptionUnit;
            return stkValue - fundValue;
        }
        /// <summary>
        /// 套利点数据集合
        /// </summary>
        public ArbitragingPoints ArbitragingPoints
        {
            // Markers for the current list, drawn on the main chart. The metadata default is one
            // collection object shared by every window that does not assign its own.
            get { return (ArbitragingPoints)this.GetValue(ArbitragingPointsProperty); }
            set { this.SetValue(ArbitragingPointsProperty, value); }
        }


        /// <summary>
        /// 线图鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartHost_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Both charts report the hovered index through TimeValue, and it is checked against
            // the main chart's time axis. Each line is read only if it has that many points, so a
            // shorter line keeps its last readout.
            int timeValue = ((ChartHost)sender).TimeValue;
            if (timeValue < 0 || timeValue >= MainChartHost.ChartInfo.XAxisInfo.TimeValue.Count)
            {
                return;
            }

            if (MyXAxisBar != null)
            {
                MyXAxisBar.TimeValue = timeValue;
            }

            CurrentTime = MainChartHost.ChartInfo.XAxisInfo.TimeValue[timeValue].ToShortTimeString();
            if (timeValue < FundData.Datas.Count)
            {
                FundText = FundData.Datas[timeValue].ToString(priceFormat);
            }

            if (timeValue < IOPVData.Datas.Count)
            {
                IOPVText = IOPVData.Datas[timeValue].ToString("F6");
            }

            if (timeValue < PremiumData.Datas.Count)
            {
                PremiumText = PremiumData.Datas[timeValue].ToString("F6");
            }

            if (timeValue < DiscountData.Datas.Count)
            {
                DiscountText = DiscountData.Datas[timeValue].ToString("F6");
            }
        }
        /// <summary>
        /// 套利机会集合绑定依赖属性
        /// </summary>
        public OpportunePoints OpportunePoints
        {
            get { return (OpportunePoints)this.GetValue(OpportunePointsProperty); }
            set { this.SetValue(OpportunePointsProperty, value); }
        }

        /// <summary>
        /// Adding or clearing alert points redraws the secondary chart.
        /// </summary>
        private void OpportunePoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SecondaryChartHost.OnRender();
        }

        #endregion

        #region 主题皮肤改变
        /// <summary>
        /// Takes the chart brushes from the current theme resources and hands them to the four
        /// lines; a resource that is not found leaves that brush null. It relies on
        /// InitChartBaseInfo having created the lines, which the constructor does right after
        /// loading the XAML.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PremiumBrush = TryFindResource("PremiumChartBrush") as Brush;
            DiscountBrush = TryFindResource("DiscountChartBrush") as Brush;
            IOPVBrush = TryFindResource("IOPVBrush") as Brush;
            FundBrush = TryFindResource("FundBrush") as Brush;
            IOPVData.Brush = IOPVBrush;
            FundData.Brush = FundBrush;
            PremiumData.Brush = PremiumBrush;
            DiscountData.Brush = DiscountBrush;
        }
        /// <summary>
        /// 更换皮肤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnWindowSkinsChanged(object sender, ThemeChangedArgs e)
        {
            // Same brush refresh as OnApplyTemplate, followed by a redraw of both charts so the
            // new colours appear at once.
            PremiumBrush = TryFindResource("PremiumChartBrush") as Brush;
            DiscountBrush = TryFindResource("DiscountChartBrush") as Brush;
            IOPVBrush = TryFindResource("IOPVBrush") as Brush;
            FundBrush = TryFindResource("FundBrush") as Brush;
            IOPVData.Brush = IOPVBrush;
            FundData.Brush = FundBrush;
            PremiumData.Brush = PremiumBrush;
            DiscountData.Brush = DiscountBrush;
            MainChartHost.OnRender();
            SecondaryChartHost.OnRender();
            base.OnWindowSkinsChanged(sender, e);
        }
        #endregion
        #endregion
    }
}
