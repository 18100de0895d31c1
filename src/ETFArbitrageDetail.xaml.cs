/*
 * Backs the detail window for one ETF arbitrage and exposes its stock basket and fund operations
 * as bindable properties and commands. SetArbitrage hands the window an Arbitrage. From then on,
 * the price-strategy properties write user choices into Arbitrage.PriceInfo and call
 * ChangePriceInfo, and a change of premium/discount flag switches TemplateKey. Each basket and
 * fund order command first checks that at least one checked row qualifies. It then asks for
 * confirmation or collects settings in a dialog before calling into Basket or FundOperater.
 * Per-row price-strategy popups open non-modally, and the chosen result is copied to the row when
 * the popup unloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CRootGUI.Common.Commands;
using CRootGUI.Common.Helpers;
using Cubic.BusinessDialog;
using Cubic.Config;
using Cubic.Config.Parameter;
using Cubic.GlobalInfo;
using Cubic.Wizard;
using ETFArbitragingWindow.Model;
using Basket = ETFArbitragingWindow.Model.Basket;

namespace ETFArbitragingWindow
{
    public class ETFArbitrageDetail : WindowBase
    {
        /// <summary>
        /// Makes the first SetArbitrage call count as a new premium/discount case even if a binding
        /// already filled Arbitrage, so TemplateKey is always set on first use.
        /// </summary>
        private bool _firstShow = true;

        /// <summary>
        /// Price-strategy entries offered for the basket's stock price strategy, filled once in the
        /// constructor.
        /// </summary>
        private ObservableCollection<GlobalConst> _stkPriceStrategys;
        /// <summary>
        /// Display names of the same price-strategy list, used for the fund price.
        /// OnFundPriceStringChanged looks names up by DisplayName first, so a chosen name maps back
        /// to its InteriorId.
        /// </summary>
        private ObservableCollection<string> _fundPriceStrategyStrings;
        /// <summary>
        /// Last stock price strategy string pushed into the model, kept so the setter can skip
        /// repeats.
        /// </summary>
        private string _stkPriceStrategy;

        /// <summary>
        /// Two-way by default, so a binding to Arbitrage writes back without extra markup;
        /// SetArbitrage also assigns it directly.
        /// </summary>
        public static readonly DependencyProperty ArbitrageProperty =
            DependencyProperty.Register("Arbitrage", typeof(Arbitrage), typeof(ETFArbitrageDetail),
                                        new FrameworkPropertyMetadata(null,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                                                                      FrameworkPropertyMetadataOptions.Journal,
                                                                      DefaultPropertyChangedCallback));

        /// <summary>
        /// Passed to Basket.AutoFill when basket auto-fill starts; the constructor loads it from
        /// the global WithdrawSetting.
        /// </summary>
        public static readonly DependencyProperty WithdrawTimeoutProperty =
            DependencyProperty.Register("WithdrawTimeout", typeof(int), typeof(ETFArbitrageDetail),
                                        new FrameworkPropertyMetadata(0,
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                                                                      FrameworkPropertyMetadataOptions.Journal,
                                                                      DefaultPropertyChangedCallback));

        /// <summary>
        /// Defaults to true; BasketCompleteSetting copies it into Basket.IsOnlyShowRunning.
        /// </summary>
        public static readonly DependencyProperty BasketIsCheckedProperty =
            DependencyProperty.Register("BasketIsChecked", typeof(bool), typeof(ETFArbitrageDetail),
                new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to true; FundCompleteSetting copies it into FundOperater.IsOnlyShowRunning.
        /// </summary>
        public static readonly DependencyProperty FundIsCheckedProperty =
            DependencyProperty.Register("FundIsChecked", typeof(bool), typeof(ETFArbitrageDetail),
                new UIPropertyMetadata(true));


        public Arbitrage Arbitrage
        {
            get { return (Arbitrage)GetValue(ArbitrageProperty); }
            set { SetValue(ArbitrageProperty, value); }
        }

        public int WithdrawTimeout
        {
            get { return (int)GetValue(WithdrawTimeoutProperty); }
            set { SetValue(WithdrawTimeoutProperty, value); }
        }

        /// <summary>
        /// Raises change notification only when a different collection instance is assigned, not
        /// when items inside it change.
        /// </summary>
        public ObservableCollection<GlobalConst> StkPriceStrategys
        {
            get { return this._stkPriceStrategys; }
            set
            {
                if (this._stkPriceStrategys == value) return;
                this._stkPriceStrategys = value;
                this.OnPropertyChanged("StkPriceStrategys");
            }
        }

        public ObservableCollection<string> FundPriceStrategyStrings
        {
            get { return this._fundPriceStrategyStrings; }
            set
            {
                if (this._fundPriceStrategyStrings == value) return;
                this._fundPriceStrategyStrings = value;
                this.OnPropertyChanged("FundPriceStrategyStrings");
            }
        }
        /// <summary>
        /// Setting a new non-empty value writes it to Arbitrage.PriceInfo.SellStkPriceStrategy
        /// before the change is raised, so Arbitrage must already be set.
        /// </summary>
        public string StkPriceStrategy
        {
            get { return this._stkPriceStrategy; }
            set
            {
                // Repeating the current value is ignored, so the model is not rewritten and
                // ChangePriceInfo is not called again.
                if (this._stkPriceStrategy == value) return;
                this._stkPriceStrategy = value;
                this.OnStkPriceStrategyChanged(value);
                this.OnPropertyChanged("StkPriceStrategy");
            }
        }

        /// <summary>
        /// Has no backing field: the getter always derives the text from Arbitrage, and the setter
        /// only pushes the text into the model.
        /// </summary>
        public string FundPriceString
        {
            get
            {
                // In price mode this shows the number (for example "1.5"). In strategy mode the
                // stored strategy id is mapped through the PriceStrategy constants to its
                // DisplayName.
                return Arbitrage.GetIsPrice() ?
                                   Arbitrage.GetFundPrice().ToString() :
                                   GlobalConst.GetGlobalConst("PriceStrategy", Arbitrage.GetFundPriceStrategy()).DisplayName;
            }
            set
            {
                // Compares against the text the model currently produces, so entering the value
                // already shown does nothing.
                if (this.FundPriceString == value) return;
                // The model is updated first, so the change notification that follows makes the
                // getter read the new state.
                this.OnFundPriceStringChanged(value);
                this.OnPropertyChanged("FundPriceString");
            }
        }

        public bool BasketIsChecked
        {
            get { return (bool)GetValue(BasketIsCheckedProperty); }
            set { SetValue(BasketIsCheckedProperty, value); }
        }

        public bool FundIsChecked
        {
            get { return (bool)GetValue(FundIsCheckedProperty); }
            set { SetValue(FundIsCheckedProperty, value); }
        }


        /// <summary>
        /// Every read builds a new command. The handler gets the clicked Label, the mouse event and
        /// the row's BasketItem, and opens a price-strategy popup for that row.
        /// </summary>
        public ICommand BasketPriceStrategyCommand
        {
            get
            {
                return new DelegateCommand<Label, MouseButtonEventArgs, BasketItem>
                     (
                     (s, e, o) =>
                     {
                         // The popup is seeded with the row's current strategy and keeps the row
                         // as Stock, so BPSUnloaded can write the result back to the same item.
                         var bps = new BasketPriceStrategy {OpenButton = s, OwnerWindow = Window,PriceStrategyCode = o.PriceStrategy,Stock = o};
                         // Show does not block, so the result is collected when the popup unloads
                         // rather than after this line.
                         bps.Unloaded += this.BPSUnloaded;
                         bps.Show();
                     }
                     );
            }
        }


        /// <summary>
        /// Same popup as the basket command, bound to a FundItem row; FPSUnloaded applies its
        /// result only when Stock is a FundItem.
        /// </summary>
        public ICommand FundPriceStrategyCommand
        {
            get
            {
                return new DelegateCommand<Label, MouseButtonEventArgs, FundItem>
                     (
                     (s, e, o) =>
                     {
                         var bps = new BasketPriceStrategy {OpenButton = s, OwnerWindow = Window,PriceStrategyCode = o.PriceStrategy,Stock = o};
                         bps.Unloaded += this.FPSUnloaded;
                         bps.Show();
                     });
            }
        }

        #region 篮子操作

        /// <summary>
        /// Every read returns a new command. Running it applies the current BasketIsChecked value
        /// to the basket's IsOnlyShowRunning filter.
        /// </summary>
        public IControlCommand BasketCompleteSetting
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  Arbitrage.Basket.IsOnlyShowRunning = BasketIsChecked;
                                              }
                                          );
            }
        }

        /// <summary>
        /// Fill-order flow for the basket: require at least one eligible checked row, ask for a
        /// fill strategy in a modal FillSetting dialog, and then fill.
        /// </summary>
        public IControlCommand BasketFillOrderCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  Basket basket = Arbitrage.Basket;
                                                  // With no basket yet, the command does nothing and
                                                  // shows no message.
                                                  if (basket == null) return;
                                                  // The count only gates the action. A row qualifies
                                                  // when it is non-null and checked, and its Item
                                                  // exists and reports CanFillOrder; FillOrder itself
                                                  // gets only the strategy.
                                                  int n =
                                                      basket.BasketItems.Count(
                                                          o => o != null && o.IsChecked && o.Item!=null && o.Item.CanFillOrder());
                                                  // None qualify: the message asks the user to pick
                                                  // codes whose difference is above zero and whose
                                                  // pending quantity is zero, and nothing is sent.
                                                  if (n == 0)
                                                  {
                                                      MessageBox.Show("请选择满足补单条件（差额大于零，并且挂单数量等于零）的证券代码", "提示", MessageBoxButton.OK);
                                                      return;
                                                  }
                                                  var fw = new FillSetting();
                                                  fw.ShowDialog(this.Window);
                                                  // Closing the dialog without success leaves the
                                                  // basket untouched.
                                                  if (fw.IsSuccess)
                                                      basket.FillOrder(fw.Strategy);
                                              }
                                          );
            }
        }

        /// <summary>
        /// Withdraw flow for the basket: at least one checked row must report CanWithdrawOrder, and
        /// the user must answer Yes before Basket.WithdrawOrder is called.
        /// </summary>
        public IControlCommand BasketWithdrawOrderCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  Basket basket = Arbitrage.Basket;
                                                  int n =
                                                      basket.BasketItems.Count(
                                                          o => o != null && o.Item!=null && o.IsChecked && o.Item.CanWithdrawOrder());
                                                  if (n == 0)
                                                  {
                                                      MessageBox.Show("请选择满足撤单条件（挂单数量大于零）的证券代码", "提示", MessageBoxButton.OK);
                                                      return;
                                                  }
                                                  // Any answer other than Yes cancels without a
                                                  // message.
                                                  if (MessageBox.Show("是否进行撤单", "确认窗口", MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                      basket.WithdrawOrder();
                                              }
                                          );
            }
        }

        /// <summary>
        /// Starts basket auto withdraw-and-refill after a Yes confirmation, passing the
        /// WithdrawTimeout read from global configuration.
        /// </summary>
        public IControlCommand BasketAutoFillCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  Basket basket = Arbitrage.Basket;
                                                  if (MessageBox.Show("是否启动自动撤补", "确认窗口", MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                      basket.AutoFill(WithdrawTimeout);
                                              }
                                          );
            }
        }


        /// <summary>
        /// Stops basket auto withdraw-and-refill after a Yes confirmation; with no basket, nothing
        /// is asked or done.
        /// </summary>
        public IControlCommand BasketStopAutoFillCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  Basket basket = Arbitrage.Basket;
                                                  if (basket != null)
                                                  {
                                                      if (MessageBox.Show("是否停止自动撤补", "确认窗口", MessageBoxButton.YesNo,
                                                                          MessageBoxImage.Question) ==
                                                          MessageBoxResult.Yes)
                                                          basket.StopAutoFill();
                                                  }
                                              }
                                          );
            }
        }

        #endregion

        #region Fund操作

        /// <summary>
        /// Every read returns a new command. Running it applies the current FundIsChecked value to
        /// the fund operator's IsOnlyShowRunning filter.
        /// </summary>
        public IControlCommand FundCompleteSetting
        {
            get
            {
                return new ControlCommand(cc =>
                {
                    Arbitrage.FundOperater.IsOnlyShowRunning = this.FundIsChecked;
                }
                );
            }
        }

        /// <summary>
        /// Same fill flow as the basket command, run against FundOperater.FundItems and
        /// FundOperater.FillOrder.
        /// </summary>
        public IControlCommand FundFillOrderCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  FundOperater fundOperater = Arbitrage.FundOperater;
                                                  // A fund row qualifies under the same test as a
                                                  // basket row: non-null and checked, with a non-null
                                                  // Item that reports CanFillOrder.
                                                  int n =
                                                      fundOperater.FundItems.Count(
                                                          o => o != null && o.IsChecked && o.Item != null && o.Item.CanFillOrder());
                                                  if (n == 0)
                                                  {
                                                      MessageBox.Show("请选择满足补单条件（差额大于零，并且挂单数量等于零）的证券代码", "提示", MessageBoxButton.OK);
                                                      return;
                                                  }

                                                  var fw = new FillSetting();
                                                  fw.ShowDialog(this.Window);
                                                  if (fw.IsSuccess)
                                                      fundOperater.FillOrder(fw.Strategy);
                                              }
                                          );
            }
        }

        /// <summary>
        /// Same withdraw flow as the basket command, gated on checked FundItems that report
        /// CanWithdrawOrder.
        /// </summary>
        public IControlCommand FundWithdrawOrderCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  FundOperater fundOperater = Arbitrage.FundOperater;
                                                  int n =
                                                      fundOperater.FundItems.Count(
                                                          o => o != null && o.Item != null && o.IsChecked && o.Item.CanWithdrawOrder());
                                                  if (n == 0)
                                                  {
                                                      MessageBox.Show("请选择满足撤单条件（挂单数量大于零）的证券代码", "提示", MessageBoxButton.OK);
                                                      return;
                                                  }
                                                  if (MessageBox.Show("是否进行撤单", "确认窗口", MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                      fundOperater.WithdrawOrder();
                                              }
                                          );
            }
        }

        /// <summary>
        /// Starts fund auto withdraw-and-refill after a Yes confirmation. Unlike the basket
        /// version, no timeout is passed.
        /// </summary>
        public IControlCommand FundAutoFillCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  FundOperater fundOperater = Arbitrage.FundOperater;
                                                  if (MessageBox.Show("是否启动自动撤补", "确认窗口", MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                      fundOperater.AutoFill();
                                              }
                                          );
            }
        }

        /// <summary>
        /// Stops fund auto withdraw-and-refill after a Yes confirmation.
        /// </summary>
        public IControlCommand FundStopAutoFillCommand
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  FundOperater fundOperater = Arbitrage.FundOperater;

                                                  if (MessageBox.Show("是否停止自动撤补", "确认窗口", MessageBoxButton.YesNo,
                                                                      MessageBoxImage.Question) == MessageBoxResult.Yes)
                                                      fundOperater.StopAutoFill();
                                              }
                                          );
            }
        }

        #endregion

        /// <summary>
        /// Edits the basket's auto-fill price strategy and withdraw interval in an AutoSetting
        /// dialog opened with the buy template.
        /// </summary>
        public IControlCommand BuyBasketAutoFillSetting
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  // The dialog starts from the basket's current
                                                  // values, so cancelling leaves them as they were.
                                                  var autoSetting = new AutoSetting
                                                                        {
                                                                            PriceStrategyInfo =
                                                                                Arbitrage.Basket.BasketAutoFillPriceStrategy,
                                                                            WithdrawInterval =
                                                                                Arbitrage.Basket.BasketWithdrawInterval
                                                                        };
                                                  // true selects the buy template; the sell command
                                                  // passes false and otherwise reads and writes the
                                                  // same two Basket properties.
                                                  autoSetting.ChangeTemplateKey(true);
                                                  bool? dialogResult = autoSetting.ShowDialog(Window);
                                                  // Only an explicit true result is saved; false or
                                                  // null (dialog closed) discards the edits.
                                                  if (dialogResult == true)
                                                  {
                                                      Arbitrage.Basket.BasketAutoFillPriceStrategy =
                                                          autoSetting.PriceStrategyInfo;
                                                      Arbitrage.Basket.BasketWithdrawInterval = autoSetting.WithdrawInterval;
                                                  }
                                              }
                                          );
            }
        }

        /// <summary>
        /// Sell counterpart of BuyBasketAutoFillSetting, sharing the same
        /// BasketAutoFillPriceStrategy and BasketWithdrawInterval values.
        /// </summary>
        public IControlCommand SellBasketAutoFillSetting
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  var autoSetting = new AutoSetting
                                                                        {
                                                                            PriceStrategyInfo =
                                                                                Arbitrage.Basket.BasketAutoFillPriceStrategy,
                                                                            WithdrawInterval =
                                                                                Arbitrage.Basket.BasketWithdrawInterval
                                                                        };
                                                  autoSetting.ChangeTemplateKey(false);
                                                  bool? dialogResult = autoSetting.ShowDialog(Window);
                                                  if (dialogResult == true)
                                                  {
                                                      Arbitrage.Basket.BasketAutoFillPriceStrategy =
                                                          autoSetting.PriceStrategyInfo;
                                                      Arbitrage.Basket.BasketWithdrawInterval = autoSetting.WithdrawInterval;
                                                  }
                                              }
                                          );
            }
        }

        /// <summary>
        /// Fund-side auto-fill settings dialog with the buy template; edits
        /// FundAutoFillPriceStrategy and FundWithdrawInterval and saves them only on a true dialog
        /// result.
        /// </summary>
        public IControlCommand BuyFundAutoFillSetting
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  var autoSetting = new AutoSetting
                                                                        {
                                                                            PriceStrategyInfo =
                                                                                Arbitrage.FundOperater.FundAutoFillPriceStrategy,
                                                                            WithdrawInterval =
                                                                                Arbitrage.FundOperater.FundWithdrawInterval
                                                                        };
                                                  autoSetting.ChangeTemplateKey(true);
                                                  bool? dialogResult = autoSetting.ShowDialog(Window);
                                                  if (dialogResult == true)
                                                  {
                                                      Arbitrage.FundOperater.FundAutoFillPriceStrategy =
                                                          autoSetting.PriceStrategyInfo;
                                                      Arbitrage.FundOperater.FundWithdrawInterval =
                                                          autoSetting.WithdrawInterval;
                                                  }
                                              }
                                          );
            }
        }

        /// <summary>
        /// Sell-template version of the fund settings dialog, writing to the same two FundOperater
        /// properties as the buy version.
        /// </summary>
        public IControlCommand SellFundAutoFillSetting
        {
            get
            {
                return new ControlCommand(cc =>
                                              {
                                                  var autoSetting = new AutoSetting
                                                                        {
                                                                            PriceStrategyInfo =
                                                                                Arbitrage.FundOperater.FundAutoFillPriceStrategy,
                                                                            WithdrawInterval =
                                                                                Arbitrage.FundOperater.FundWithdrawInterval
                                                                        };
                                                  autoSetting.ChangeTemplateKey(false);
                                                  bool? dialogResult = autoSetting.ShowDialog(Window);
                                                  if (dialogResult == true)
                                                  {
                                                      Arbitrage.FundOperater.FundAutoFillPriceStrategy =
                                                          autoSetting.PriceStrategyInfo;
                                                      Arbitrage.FundOperater.FundWithdrawInterval =
                                                          autoSetting.WithdrawInterval;
                                                  }
                                              }
                                          );
            }
        }

        /// <summary>
        /// Loads the XAML before any property is set, fills the strategy lists and registers this
        /// window, then reads the withdraw timeout from global configuration.
        /// </summary>
        public ETFArbitrageDetail()
        {
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("ETFArbitrageDetail.xaml", UriKind.Relative));
            
            // Both lists come from the same PriceStrategy constants: full entries for the stock
            // strategy, display names only for the fund price text.
            StkPriceStrategys = new ObservableCollection<GlobalConst>(GlobalConst.GetGlobalConstDataList("PriceStrategy"));

            FundPriceStrategyStrings = new ObservableCollection<string>(GlobalConst.GetGlobalConstDataList("PriceStrategy").Select(x => x.DisplayName));

            // Stores this window in a shared static slot, so the most recently constructed detail
            // window is the one held there.
            Model.GlobalInfo.DetailWindowInstance = this;
            WithdrawSetting withdrawSetting;
            ConfigTool.GetNodeInGloabalParaConfig(out withdrawSetting);
            WithdrawTimeout = withdrawSetting.WithdrawTimeout;
        }

        /// <summary>
        /// Switches the window to another arbitrage. It sets the price-strategy fields from that
        /// arbitrage and changes the template only when the premium/discount case changes.
        /// </summary>
        public void SetArbitrage(Arbitrage arbitrage)
        {
            // Passing the arbitrage already shown does nothing, not even a refresh of the price
            // fields.
            if (Arbitrage == arbitrage) return;
            // Example: going from one Premium arbitrage to another Premium one gives false, so
            // TemplateKey stays. Premium to Discount, no previous arbitrage, or the first call
            // gives true.
            bool isNewDiff =
                Arbitrage == null ||
                Arbitrage.DPFlag != arbitrage.DPFlag ||
                _firstShow;
            this._firstShow = false;
            // Must come before the two setters below, since their change handlers write into
            // this.Arbitrage.PriceInfo.
            Arbitrage = arbitrage;

            // When the strategy string equals the previous arbitrage's, the setter returns early
            // and nothing is written to the model.
            this.StkPriceStrategy = arbitrage.GetBasketPriceStrategy();
            // In strategy mode this passes the strategy id, not its display name.
            // OnFundPriceStringChanged still resolves it through its InteriorId fallback and
            // stores it as the sell fund strategy.
            this.FundPriceString = arbitrage.GetIsPrice() ?
                                   arbitrage.GetFundPrice().ToString() :
                                   arbitrage.GetFundPriceStrategy();
            // The getter already reads the new case, so the setter may return early; the change is
            // raised here for the new case.
            this.OnPropertyChanged("FundPriceString");

            // Same premium/discount case: the current template already fits.
            if(!isNewDiff)
                return;

            this.OnArbitrageChanged();
        }

        /// <summary>
        /// Picks the tab for the arbitrage's OptStatus: Buying gives 0, BuyCompleted or
        /// PurchasingOrRedeeming gives 1, and every other status gives 2.
        /// </summary>
        public void ChangeSelectedTab()
        {
            switch (Arbitrage.OptStatus)
            {
                case OptStatus.Buying:
                    Arbitrage.SelectedTabIndex = 0;
                    return;
                case OptStatus.BuyCompleted:
                case OptStatus.PurchasingOrRedeeming:
                    Arbitrage.SelectedTabIndex = 1;
                    return;
                default:
                    Arbitrage.SelectedTabIndex = 2;
                    return;
            }
        }

        /// <summary>
        /// Turns user text into a fund price setting. Text that parses as a number sets a fixed
        /// sell price. Other text must name a PriceStrategy by display name or id, otherwise an
        /// error box is shown.
        /// </summary>
        private void OnFundPriceStringChanged(string str)
        {
            // Null or empty text is ignored, so clearing the field keeps the previous setting.
            if (string.IsNullOrEmpty(str))
                return;

            double fundPrice;
            // Parsing uses the current culture. Example: "1.234" sets IsSellPrice true and
            // SellFundPrice 1.234. A negative number is also taken as a price.
            if (double.TryParse(str, out fundPrice))
            {//现价下单
                this.Arbitrage.PriceInfo.IsSellPrice = true;
                this.Arbitrage.PriceInfo.SellFundPrice = fundPrice;
                this.Arbitrage.ChangePriceInfo();
                return;
            }

            //策略下单
            var list = GlobalConst.GetGlobalConstDataList("PriceStrategy");
            // Display names are tried first and interior ids second, so both a name picked from
            // FundPriceStrategyStrings and an id from SetArbitrage resolve.
            GlobalConst gcItem = list.FirstOrDefault(x => x.DisplayName == str) ?? list.FirstOrDefault(x => x.InteriorId == str);
            if (gcItem != null)
            {
                this.Arbitrage.PriceInfo.IsSellPrice = false;
                this.Arbitrage.PriceInfo.SellFundPriceStrategy = gcItem.InteriorId;
                this.Arbitrage.ChangePriceInfo();
            }
            else
            {
                // Nothing in PriceInfo changes when the text matches neither a number nor a
                // strategy.
                MessageBox.Show("输入了错误的价格策略！");
            }

        }

        /// <summary>
        /// Stores a non-empty stock strategy string as SellStkPriceStrategy and applies it with
        /// ChangePriceInfo; null or empty is dropped.
        /// </summary>
        private void OnStkPriceStrategyChanged(string str)
        {
            if (string.IsNullOrEmpty(str))
                return;

            this.Arbitrage.PriceInfo.SellStkPriceStrategy = str;
            this.Arbitrage.ChangePriceInfo();
        }

        /// <summary>
        /// Any DPFlag other than Premium selects the "Discount" template.
        /// </summary>
        private void OnArbitrageChanged()
        {
            this.TemplateKey = (this.Arbitrage.DPFlag == DPFlag.Premium)
                                   ? "Premium"
                                   : "Discount";
        }

        /// <summary>
        /// Runs when a basket price-strategy popup unloads. The result is copied only if the user
        /// confirmed (IsSure) and the popup's Stock is a BasketItem; otherwise the row keeps its
        /// strategy.
        /// </summary>
        void BPSUnloaded(object sender, RoutedEventArgs e)
        {
            var bps = sender as BasketPriceStrategy;
            if (bps != null && bps.IsSure)
            {
                if (bps.Stock != null)
                {
                    var item = bps.Stock as BasketItem;
                    if (item != null)
                        item.PriceStrategy = bps.Result;
                }
            }

        }

        /// <summary>
        /// Fund-row counterpart of BPSUnloaded: a confirmed popup result goes to the FundItem it
        /// was opened for, and anything else is ignored.
        /// </summary>
        private void FPSUnloaded(object sender, RoutedEventArgs e)
        {
            var bps = sender as BasketPriceStrategy;
            if (bps != null && bps.IsSure)
            {
                if (bps.Stock != null)
                {
                    var item = bps.Stock as FundItem;
                    if (item != null)
                        item.PriceStrategy = bps.Result;
                }
            }
        }


    }
}
