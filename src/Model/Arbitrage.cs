using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CRootGUI.Common.Helpers;
using Cubic.Account;
using Cubic.Business;
using Cubic.Quotation;
using Cubic.Trade;
using ETFArbitragingWindow.Annotations;
using ETFArbitragingWindow.Chart;
using ETFArbMessages;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 一次套利：溢价为 买股票 → 申购 → 卖基金，折价为 买基金 → 赎回 → 卖股票。
    /// 各腿以 ETFArbTRDOrderREQ 送往交易服务器（带套利号与阶段），回报经 Basket/FundOperater/AROperater 回到 OrderComplete/OrderFailed
    /// </summary>
    public class Arbitrage : INotifyPropertyChanged, IDisposable
    {
        #region 字段
        private readonly ObservableCollection<Arbitrage> _owner;
        private readonly Action<ObservableCollection<Arbitrage>> _statusChanged;
        private OptStatus _optStatus = OptStatus.Buying;
        private int _selectedTabIndex;
        private object _parentWindow;
        #endregion

        #region 构造函数
        /// <summary>
        /// 新套利；symbolId 为 ETF 的 ServerCode，orderQty 为申赎单位数
        /// </summary>
        public Arbitrage(DPFlag dpFlag, long internalAcctId, string symbolId, int orderQty, PriceInfo priceInfo,
                         ObservableCollection<Arbitrage> owner, Action<ObservableCollection<Arbitrage>> statusChanged)
            : this(dpFlag, internalAcctId, symbolId, orderQty, priceInfo, owner)
        {
            _statusChanged = statusChanged;
        }

        /// <summary>
        /// 从服务器的套利信息恢复，并按批次号接回各腿；该套利在 batchSerialNos 中缺少应有的批次时抛出 NullReferenceException
        /// </summary>
        public Arbitrage(QRYETFArbInfoANS.ETFArbitragingInfos.ETFArbitragingInfosItem item, QRYETFArbInfoANS.ETFArbBatchSerialNoGroup batchSerialNos,
                         ObservableCollection<Arbitrage> owner, PriceInfo priceInfo)
            : this((DPFlag)item.ArbitrageType, item.InternalAcctId, item.ExchID + item.FundCode, item.OrderQty, priceInfo, owner)
        {
            ArbitrageNo = item.ArbitrageNo;
            OrderTime = DateTimeHelper.ToDateTime(item.OrderTime);
            var stage = (OptStatus)item.OptStatus;
            OptStatus = stage;
            Func<OptStatus, long> batchOf = status => batchSerialNos.FirstOrDefault(b => b.ArbitrageNo == ArbitrageNo && b.OptStatus == (int)status).BatchSerialNo;

            bool isPremium = DPFlag == DPFlag.Premium;
            AttachLeg(isPremium, batchOf(OptStatus.Buying));
            // 卖出腿先于申赎接回，申赎回放完成时便不会再次下卖单
            if (stage >= OptStatus.CreationComplete)
                AttachLeg(!isPremium, batchOf(OptStatus.CreationComplete));
            if (stage >= OptStatus.PurchasingOrRedeeming)
            {
                AROperater = new AROperater(this);
                AROperater.Order(batchOf(OptStatus.PurchasingOrRedeeming));
            }
        }

        private Arbitrage(DPFlag dpFlag, long internalAcctId, string symbolId, long orderQty, PriceInfo priceInfo, ObservableCollection<Arbitrage> owner)
        {
            DPFlag = dpFlag;
            InternalAccountID = internalAcctId;
            SymbolID = symbolId;
            OrderQty = orderQty;
            PriceInfo = priceInfo;
            _owner = owner;
            AccountInfo = AccountCenter.Instance.GetAccount(internalAcctId);
            CNAcctId = BusinessCenter.TradeCenter.GetAcctID(internalAcctId);
            ETFSymbol = BusinessCenter.QuotationCenter.GetSymbol(symbolId) as ETFSymbol;
            FundSymbol = BusinessCenter.QuotationCenter.GetSymbol(ETFSymbol.TargetCode);
            bool isPremium = dpFlag == DPFlag.Premium;
            Basket = new Basket(this, isPremium ? 'B' : 'S');
            FundOperater = new FundOperater(this, isPremium ? 'S' : 'B');
            ChangePriceInfo();
        }
        #endregion

        #region 属性
        public DPFlag DPFlag { get; private set; }
        public long InternalAccountID { get; private set; }
        public AccountInfo AccountInfo { get; private set; }
        public AcctIdInfo CNAcctId { get; private set; }
        //ETF 的 ServerCode
        public string SymbolID { get; private set; }
        public ETFSymbol ETFSymbol { get; private set; }
        public SymbolBase FundSymbol { get; private set; }
        //申赎单位数
        public long OrderQty { get; private set; }
        public PriceInfo PriceInfo { get; private set; }
        public int ArbitrageNo { get; private set; }
        public DateTime OrderTime { get; private set; }
        public Basket Basket { get; private set; }
        public FundOperater FundOperater { get; private set; }
        public AROperater AROperater { get; private set; }
        //图上的套利点（无人设置；DefaultWindow 为空时自建）
        public ArbitragingItem ArbitragingItem { get; private set; }

        public OptStatus OptStatus
        {
            get { return _optStatus; }
            private set
            {
                if (_optStatus == value)
                    return;
                _optStatus = value;
                // Basket.IsBeginAR 随阶段而变
                Basket.RefreshApplyCashReplaceAmt();
                OnPropertyChanged();
                if (_statusChanged != null)
                    _statusChanged(_owner);
            }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value)
                    return;
                _selectedTabIndex = value;
                OnPropertyChanged();
            }
        }

        // 预估现金差额 = 每单位预估现金差额 × 申赎单位数
        public double EstimatesCashDiffAmt
        {
            get { return ETFSymbol.EstimateSettlementCashAmt * OrderQty; }
        }

        // 成本 = 买入腿金额（已成交金额 + 未成交部分按当前行情估算），溢价另加预估现金差额
        public double Cost
        {
            get { return DPFlag == DPFlag.Premium ? Basket.GetAmount() + EstimatesCashDiffAmt : FundOperater.GetAmount(); }
        }

        // 预估收益 = 卖出腿金额（折价另加预估现金差额）− 成本
        public double EstimatesRealTimeEarnings
        {
            get { return (DPFlag == DPFlag.Premium ? FundOperater.GetAmount() : Basket.GetAmount() + EstimatesCashDiffAmt) - Cost; }
        }

        // 每份收益 = 预估收益 /（申赎单位数 × 最小申赎单位）
        public double RealTimeEarningsPrice
        {
            get
            {
                var shares = OrderQty * ETFSymbol.CreationRedemptionUnit;
                return shares == 0 ? 0 : EstimatesRealTimeEarnings / shares;
            }
        }
        #endregion

        #region 流程
        /// <summary>
        /// 买入腿：溢价买股票，折价买基金；取消、失败或全部被拒时返回 false
        /// </summary>
        public bool BuyStkOrFund()
        {
            bool isPremium = DPFlag == DPFlag.Premium;
            OrderTime = FundSymbol.Market != null ? FundSymbol.Market.Now : DateTimeHelper.Now;
            if (!(isPremium ? Basket.Order() : FundOperater.Order()))
            {
                // 未送出：调用方不保留本套利
                Dispose();
                return false;
            }
            var proxy = isPremium ? Basket.OrderProxy : FundOperater.OrderProxy;
            if (proxy.Items.All(x => x.Records.Count > 0 && x.Records.All(r => r.StatusCode == "NF")))
            {
                ShowMessage("委托被拒绝");
                Dispose();
                return false;
            }
            AddOperatingRecord(isPremium ? Operating.BuyStock : Operating.BuyFund);
            return true;
        }

        /// <summary>
        /// 买入完成后申购（溢价）或赎回（折价）；申赎完成时自动下卖出腿（见 OrderComplete）
        /// </summary>
        public void PROrSell(object mainWindow)
        {
            _parentWindow = mainWindow;
            if (OptStatus != OptStatus.BuyCompleted)
            {
                ShowMessage(OptStatus == OptStatus.Buying ? "买入尚未完成" : "申购/赎回进行中");
                return;
            }
            var arOperater = new AROperater(this);
            if (!arOperater.Order(ArbitrageNo, OrderComplete, OrderFailed))
            {
                arOperater.Dispose();
                return;
            }
            AROperater = arOperater;
            OnPropertyChanged("AROperater");
            AddOperatingRecord(DPFlag == DPFlag.Premium ? Operating.Subscribe : Operating.Redemption);
            Advance(OptStatus.PurchasingOrRedeeming);
        }

        /// <summary>
        /// 一条腿完成：买入腿 → BuyCompleted；申赎 → CreationComplete 并下卖出腿；卖出腿 → AllCompleted
        /// </summary>
        public void OrderComplete(Sender sender)
        {
            bool isPremium = DPFlag == DPFlag.Premium;
            if (sender == Sender.AROperater)
            {
                Advance(OptStatus.CreationComplete);
                // 回报可能重复到达；卖出腿只下一次
                if (OptStatus != OptStatus.CreationComplete || (isPremium ? FundOperater.IsOrder : Basket.IsOrder))
                    return;
                if (isPremium ? FundOperater.Order() : Basket.Order())
                    AddOperatingRecord(isPremium ? Operating.SellFund : Operating.SellStock);
                return;
            }
            bool isBuyLeg = (sender == Sender.Basket) == isPremium;
            Advance(isBuyLeg ? OptStatus.BuyCompleted : OptStatus.AllCompleted);
        }

        public void OrderFailed(Sender sender)
        {
            Advance(OptStatus.Stop);
        }

        // 阶段只前进
        private void Advance(OptStatus status)
        {
            if (status > OptStatus)
                OptStatus = status;
        }

        private void AttachLeg(bool isBasket, long batchSerialNo)
        {
            var proxy = new BatchOrderProxy(InternalAccountID, batchSerialNo);
            if (isBasket)
                Basket.Attach(proxy);
            else
                FundOperater.Attach(proxy);
        }

        /// <summary>
        /// 送出一条腿：需要时先确认，再以本套利号与当前阶段请求；返回该批次的委托代理，取消或失败时为 null
        /// </summary>
        internal BatchOrderProxy OrderLeg(Sender sender, List<OrderItem> lines)
        {
            if (lines.Count == 0)
            {
                ShowMessage("没有可委托的证券");
                return null;
            }
            var input = new OrderInput();
            var details = new ETFArbTRDOrderREQ.ETFOrderDetails();
            foreach (var line in lines)
            {
                line.InternalAcctId = InternalAccountID;
                line.RegID = CNAcctId.Account.GetMainRegIDByExchID(line.ExchID);
                line.MktOrderFlag = ' ';
                input.OrderList.Add(line);
                details.Items.Add(new ETFArbTRDOrderREQ.ETFOrderDetails.ETFOrderDetailsItem
                    {
                        BSType = line.BSType,
                        ExchID = line.ExchID,
                        OrderPrice = line.OrderPrice,
                        OrderQty = line.OrderQty,
                        RegID = line.RegID,
                        StkID = line.StkID
                    });
            }
            if (ETFArbitrageSetting.IsDelegationConfirm && !IsOrderConfirmed(sender, input))
                return null;

            var request = new ETFArbTRDOrderREQ
                {
                    OptStatus = (int)OptStatus,
                    OrderFlag = 'N',
                    OrderQty = OrderQty,
                    ETFOrderDetailsGroup = details,
                    InternalAcctId = InternalAccountID,
                    StkID = FundSymbol.TradeCode,
                    ExchID = ETFSymbol.ExchID,
                    FundCode = ETFSymbol.TradeCode,
                    ArbitrageNo = ArbitrageNo,
                    Channel = 'E',
                    Source = 'C'
                };
            var answer = BusinessCenter.RequestCenter.Request(request, 15000) as ETFArbTRDTradeOrderANS;
            if (answer == null)
            {
                ShowMessage("委托失败：交易服务器无应答");
                return null;
            }
            ArbitrageNo = answer.ArbitrageNo;
            return new BatchOrderProxy(InternalAccountID, answer.BatchSerialNo);
        }
        #endregion

        #region 价格
        public void ChangePriceInfo(PriceInfo priceInfo)
        {
            PriceInfo = priceInfo;
            ChangePriceInfo();
        }

        /// <summary>
        /// 价格设置用于尚未委托的腿：买入腿用买方设置，卖出腿用卖方设置
        /// </summary>
        public void ChangePriceInfo()
        {
            bool isPremium = DPFlag == DPFlag.Premium;
            if (!Basket.IsOrder)
                Basket.SetPriceStrategy(isPremium ? PriceInfo.BuyStkPriceStrategy : PriceInfo.SellStkPriceStrategy);
            if (FundOperater.IsOrder)
                return;
            if (isPremium)
                FundOperater.SetPrice(PriceInfo.IsSellPrice, PriceInfo.SellFundPrice, PriceInfo.SellFundPriceStrategy);
            else
                FundOperater.SetPrice(PriceInfo.IsBuyPrice, PriceInfo.BuyFundPrice, PriceInfo.BuyFundPriceStrategy);
        }

        // 以下为明细窗口编辑的卖出设置
        public string GetBasketPriceStrategy()
        {
            return PriceInfo.SellStkPriceStrategy;
        }

        public bool GetIsPrice()
        {
            return PriceInfo.IsSellPrice;
        }

        public double GetFundPrice()
        {
            return PriceInfo.SellFundPrice;
        }

        public string GetFundPriceStrategy()
        {
            return PriceInfo.SellFundPriceStrategy;
        }

        // 申购 'A'，赎回 'R'
        public char GetARBSType()
        {
            return DPFlag == DPFlag.Premium ? 'A' : 'R';
        }

        public void RefreshEstimatesRealTimeEarnings()
        {
            OnPropertyChanged("Cost");
            OnPropertyChanged("EstimatesCashDiffAmt");
            OnPropertyChanged("EstimatesRealTimeEarnings");
            OnPropertyChanged("RealTimeEarningsPrice");
        }

        // 腿金额 = 已成交金额 + 未成交数量按当前行情（自动策略）估算的金额
        internal static double GetLegAmount(SymbolBase symbol, char bsType, long qty, BatchOrderProxyItemInfo item)
        {
            double amount = item == null ? 0 : item.Records.Sum(x => Math.Abs(x.TotalReckoningAmt));
            long restQty = qty - (item == null ? 0 : item.TotalKnockQty);
            if (restQty > 0)
                amount += OrderPrice.GetStrategyPrice(symbol, "AT", bsType, restQty).Item2.GetValueOrDefault();
            return amount;
        }
        #endregion

        #region 操作记录与对话框
        public object GetParentWindow()
        {
            return _parentWindow;
        }

        private void AddOperatingRecord(Operating operating)
        {
            var record = new OperatingRecord
                {
                    ArbitrageNo = ArbitrageNo,
                    CodeInfo = FundSymbol.TradeCode + " " + FundSymbol.Name,
                    Operating = operating,
                    OptTime = DateTimeHelper.Now,
                    InternalAccountID = InternalAccountID,
                    AccountID = AccountInfo.AcctID
                };
            OnWindow(() => AddToOperatingList(record));
        }

        // 记入主窗口的操作列表（最新在前）
        private static void AddToOperatingList(OperatingRecord record)
        {
            var window = GlobalInfo.MainWindowInstance;
            if (window != null)
                window.Dispatcher.BeginInvoke(new Action(() => window.OperatingList.Insert(0, record)));
        }

        private bool IsOrderConfirmed(Sender sender, OrderInput input)
        {
            var confirmOrder = new ConfirmOrder(this, sender) { Input = input };
            confirmOrder.ShowDialog(GetParentWindow() ?? GlobalInfo.MainWindowInstance);
            return confirmOrder.IsSuccess;
        }

        private static void ShowMessage(string text)
        {
            OnWindow(() => MessageBox.Show(text, "提示", MessageBoxButton.OK));
        }

        // 主窗口与对话框只在平台初始化本插件（GlobalInfo.Initialize）之后才有
        private static void OnWindow(Action action)
        {
            if (GlobalInfo.PlatformProxy != null)
                action();
        }
        #endregion

        public void Dispose()
        {
            Basket.Dispose();
            FundOperater.Dispose();
            if (AROperater != null)
                AROperater.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
