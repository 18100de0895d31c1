/*
 * Places an ETF creation or redemption order for one Arbitrage and then tracks how it executes.
 * The constructor copies the symbols, quantity, direction and account from the Arbitrage, stores
 * an estimated commission in KnockFee, and subscribes to quotes for every basket item so that each
 * quote snapshot or update reruns UpdateQty. UpdateQty works out the subscribable units, the
 * redeemable units and the cash needed. Order checks those figures against the order quantity,
 * sends the request, and attaches a RecordQueryTool keyed by the batch number the server returns.
 * Each matching record change then passes through ProcessRecord, which refreshes the amounts and
 * reports completion or failure back to the Arbitrage.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ETFArbitragingWindow.Annotations;
using ETFArbMessages;
using CRootGUI.Common;
using Cubic.Business;
using Cubic.Quotation;
using Cubic.Trade;
using Cubic.Trade.Tools;
using Cubic.Account.Position;

namespace ETFArbitragingWindow.Model
{
    /* 该类仅为Arbitrage类的辅助类，不播放任何有价值的信息
     * 专门用于执行下单操作
     */
    public class AROperater : INotifyPropertyChanged, IDisposable
    {
        #region 数据定义区
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly ETFSymbol _etfSymbol;          //ETF标准合约
        private readonly long _orderQty;                //交易数量
        private readonly long _internalAcctID;          //交易账户
        private readonly Arbitrage _arbitrage;
        /// <summary>
        /// Order direction taken from the Arbitrage. It keys the fee-rate lookup in the
        /// constructor, and 'A' selects the subtraction branch of the KnockFee formula in
        /// ProcessRecord.
        /// </summary>
        private readonly char _bsType;
        private RecordQueryTool _recordQueryTool;       //监听订单状态
        private double _knockRatio;                     //成交比例
        private double _knockFee;                       //成交金额
        /// <summary>
        /// Batch number from the server's answer or from Order(long). RecordQueryCondition and
        /// ProcessRecord drop every record with a different value, so it must be set before the
        /// query tool is created.
        /// </summary>
        private long _batchSerialNo;
        private double _requiredUsableAmt;              //所需可用资金
        private double _applyCashReplaceTotalAmt;       // 申购/赎回现金替代总金额 （不含ETF跟踪误差金额）
        private Basket _basket;                         // 有可能会被替换掉，不能使用readonly修饰
        private SymbolBase _fundSymbol;                 //基金合约
        /// <summary>
        /// Looked up once in the constructor by the fund's code and exchange. If it is null,
        /// UpdateQty leaves the redeem quantities unchanged.
        /// </summary>
        private SPositionRecord _fundPosition;
        #endregion

        #region 属性
        public double KnockRatio
        {
            get { return _knockRatio; }
            set
            {
                if (value.Equals(_knockRatio))
                {
                    return;
                }
                _knockRatio = value;
                OnPropertyChanged();
            }
        }

        public double KnockFee
        {
            get { return _knockFee; }
            set
            {
                if (value.Equals(_knockFee))
                {
                    return;
                }
                _knockFee = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty list so bindings have something before any order is placed. Order
        /// swaps in the query tool's own list, and the private setter raises PropertyChanged so
        /// views rebind to it.
        /// </summary>
        private ObservableCollection<OrderRecordBase> _recordList = new RWObservableCollection<OrderRecordBase>();
        /// <summary>
        /// 订单汇总表
        /// </summary>
        public ObservableCollection<OrderRecordBase> RecordList
        {
            get { return _recordList; }
            private set
            {
                _recordList = value;
                OnPropertyChanged();
            }
        }

        protected int ArbitrageNo { get; set; }

        /// <summary>
        /// 所需可用资金
        /// </summary>
        public double RequiredUsableAmt
        {
            get { return _requiredUsableAmt; }
            set
            {
                if (value.Equals(_requiredUsableAmt))
                {
                    return;
                }
                _requiredUsableAmt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 申购/赎回现金替代总金额 （含ETF跟踪误差金额）
        /// </summary>
        public double ApplyCashReplaceTotalAmt
        {
            get { return _applyCashReplaceTotalAmt; }
            set
            {
                if (value.Equals(_applyCashReplaceTotalAmt))
                {
                    return;
                }
                _applyCashReplaceTotalAmt = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region 私有方法
        private bool RecordQueryCondition(OrderRecordBase record)
        {
            // Filter handed to RecordQueryTool. Because it reads _batchSerialNo each time it is
            // evaluated, the field must hold the current batch before the tool runs.
            return (record != null && record.OrderMode == 13 && record.StkId == _etfSymbol.TradeCode && record.ExchID == _etfSymbol.ExchID && record.BatchSerialNo == _batchSerialNo);
        }
        #endregion

        #region 回调函数
        private void RecordQueryToolOnRecordChgEvent(object sender, RecordChgEventArgs recordChgEventArgs)
        {
            ProcessRecord(recordChgEventArgs.Record);
        }

        private void ProcessRecord(OrderRecordBase record)
        {
            // This test is repeated here because Order(long) also replays existing RecordList
            // entries through this method; the order mode is not rechecked.
            if (record.StkId != _etfSymbol.TradeCode || record.ExchID != _etfSymbol.ExchID || _batchSerialNo != record.BatchSerialNo)
            {
                return;
            }

            // Amounts come from the first ETF record in RecordList, not from the changed record.
            // If the list has no such record yet, the method returns before the status checks, so
            // the status carried by this call is not reported.
            OrderRecordBase etfRecord = RecordList.FirstOrDefault(x => x.StkId == _etfSymbol.TradeCode && x.ExchID == _etfSymbol.ExchID);
            if (etfRecord == null)
            {
                return;
            }

            TotalReckoningAmt = etfRecord.TotalReckoningAmt;
            // For 'A': with TotalReckoningAmt -1,005,000 and an estimated cash difference of
            // 3,000, the result is |1,005,000 - 3,000| = 1,002,000, and a negative difference
            // counts as 0. For other directions only a negative difference applies: -3,000 also
            // gives 1,002,000, while +3,000 leaves 1,005,000.
            KnockFee = _bsType == 'A' ? Math.Abs(Math.Abs(etfRecord.TotalReckoningAmt)- Math.Max(_arbitrage.EstimatesCashDiffAmt, 0)) : Math.Abs(Math.Abs(etfRecord.TotalReckoningAmt) + Math.Min(_arbitrage.EstimatesCashDiffAmt, 0)); // 预估成交金额 = |b中的ETF申赎清单总金额- 调平总金额|
            _arbitrage.RefreshEstimatesRealTimeEarnings();


            // The two status checks are independent and read the changed record, not etfRecord.
            // Any other status only updates the amounts.
            if (record.StatusCode == "EA")
            {
                _arbitrage.OrderComplete(Sender.AROperater);
            }

            if (record.StatusCode == "NF")
            {
                // 得到订单状态马上回调，订单工作完成回调
                _arbitrage.OrderFailed(Sender.AROperater);
            }
        }
        #endregion

        public AROperater(Arbitrage arbitrage)
        {
            _arbitrage = arbitrage;
            _etfSymbol = arbitrage.ETFSymbol;
            _orderQty = arbitrage.OrderQty;
            _bsType = arbitrage.GetARBSType();
            _internalAcctID = arbitrage.InternalAccountID;
            _fundSymbol = arbitrage.FundSymbol;
            _fundPosition = (arbitrage.CNAcctId.Account.Position as SAcctPosition)
                .GetRecord(_fundSymbol.TradeCode, _fundSymbol.ExchID);
            _basket = arbitrage.Basket;

            // If the rate for this direction is zero, the line below falls back to the rate looked
            // up with direction 'O'.
            var rate = _arbitrage.AccountInfo.GetCustTradingFee(_etfSymbol.ExchID, "A4", "B7", _bsType).CommisionRate ;

            rate = rate == 0 ? _arbitrage.AccountInfo.GetCustTradingFee(_etfSymbol.ExchID, "A4", "B7", 'O').CommisionRate : rate;
            // Estimated commission: units × unit size × rate, multiplied again by the ETF NAV
            // unless the fund's exchange is '0'. For example, 2 units of 1,000,000 at 0.0005 give
            // 1,000 on exchange '0'. ProcessRecord later overwrites this value with the traded
            // amount.
            KnockFee = _orderQty * _etfSymbol.CreationRedemptionUnit * rate * (_fundSymbol.ExchID == '0' ? 1 : _etfSymbol.NAV);

            // Instance field initializers run before this constructor body, so _subscribeProxy
            // already exists here. Both the first snapshot and later updates call UpdateQty.
            _subscribeProxy.SubscribeAsync(_basket.AllBasketItems.Select(x => x.Symbol).ToList());
            _subscribeProxy.Init = _subscribeProxy.Update = SubscribeProxyOnUpdate;
        }

        /// <summary>
        /// Static fields are initialized before any instance is created, so SubscribeFields is
        /// ready even though it is declared below this initializer.
        /// </summary>
        private readonly SubscribeProxy _subscribeProxy =
            new SubscribeProxy(SubscribeFields);

        // 订阅基金net字段
        private static readonly SymbolField[] SubscribeFields = new[]
            {
                (SymbolField)43, (SymbolField)46, (SymbolField)65, (SymbolField)66, (SymbolField)67, (SymbolField)68,
                (SymbolField)69, (SymbolField)75, (SymbolField)76, (SymbolField)77, (SymbolField)78, (SymbolField)79
            };

        /// <summary>
        ///    检查订单并下单
        /// </summary>
        /// <returns></returns>
        public bool Order(int arbitrageNo, Action<Sender> callback, Action<Sender> failedCallback)
        {
            UpdateQty();
            // A premium arbitrage is compared against subscribable units and any other against
            // redeemable units. Answering No, which is also the default button, cancels before
            // anything is sent.
            if (_arbitrage.DPFlag == DPFlag.Premium && CanSubscriptQty < _orderQty)
            {
                if (MessageBox.Show("可申购数量小于" + _orderQty + "，是否继续交易", "确认", MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }
            }
            if (_arbitrage.DPFlag != DPFlag.Premium && CanRedeemUnit < _orderQty)
            {
                if (MessageBox.Show("可赎回数量小于" + _orderQty + "，是否继续交易", "确认", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return false;
                }
            }
            #region 高级交易确认下单
            // This order is built only for the optional confirmation dialog. The request actually
            // sent is assembled separately below with the same direction, quantity, price 1 and
            // registration ID.
            var orderInput = new OrderInput();
            orderInput.OrderList.Add(new OrderItem
                    {
                        BSType = _bsType,
                        ExchID = _etfSymbol.ExchID,
                        OrderQty = _orderQty,
                        OrderPrice = 1,
                        MktOrderFlag = ' ',
                        StkID = _etfSymbol.TradeCode,
                        RegID = BusinessCenter.TradeCenter.GetAcctID(_internalAcctID).Account.GetMainRegIDByExchID(_etfSymbol.ExchID),
                        InternalAcctId = _internalAcctID,
                        OrderTypeFlag = "0", 
                        OrderTypeDetailFlag = "03"
                    });
            if (ETFArbitrageSetting.IsDelegationConfirm)
            {
                var confirmOrder = new ConfirmOrder(_arbitrage, Sender.AROperater)
                {
                    Input = orderInput
                };
                confirmOrder.ShowDialog(_arbitrage.GetParentWindow());
                if (!confirmOrder.IsSuccess)
                {
                    return false;
                }
            }
            #endregion

            ArbitrageNo = arbitrageNo;
            var details = new ETFArbTRDOrderREQ.ETFOrderDetails();
            details.Items.Add(new ETFArbTRDOrderREQ.ETFOrderDetails.ETFOrderDetailsItem
                {
                    BSType = _bsType,
                    OrderQty = _orderQty,
                    ExchID = _etfSymbol.ExchID,
                    OrderPrice = 1,
                    RegID = BusinessCenter.TradeCenter.GetAcctID(_internalAcctID).Account.GetMainRegIDByExchID(_etfSymbol.ExchID),
                    StkID = _etfSymbol.TradeCode
                });


            // StkID carries the fund's trade code, while FundCode and the detail item carry the
            // ETF's, all on the ETF's exchange.
            var request = new ETFArbTRDOrderREQ
            {
                OptStatus = (int)OptStatus.PurchasingOrRedeeming,
                OrderFlag = 'N',
                OrderQty = _orderQty,
                ETFOrderDetailsGroup = details,
                InternalAcctId = _internalAcctID,
                StkID = _fundSymbol.TradeCode,
                ExchID = _etfSymbol.ExchID,
                FundCode = _etfSymbol.TradeCode,
                ArbitrageNo = ArbitrageNo ,
                Channel = 'E',
                Source = 'C'
            };
            // A null result, which includes an answer of another type, is shown to the user and
            // returns false without starting the record query.
            var message = BusinessCenter.RequestCenter.Request(request, 15000) as ETFArbTRDTradeOrderANS;
            if (message == null)
            {
                MessageBox.Show("申赎委托失败：交易服务器无应答");
                return false;
            }
            // The batch number must be stored before the query tool is created, because
            // RecordQueryCondition compares every record with it. Unlike Order(long), this
            // overload does not replay records already in the list.
            _batchSerialNo = message.BatchSerialNo;
            _recordQueryTool =
                new RecordQueryTool(RecordQueryCondition);
            _recordQueryTool.Request(_internalAcctID);
            RecordList = _recordQueryTool.RecordList;
            _recordQueryTool.RecordChgEvent += RecordQueryToolOnRecordChgEvent;

            return true;
        }

        /// <summary>
        ///  下单
        /// </summary>
        /// <returns></returns>
        public bool Order(long batchSerialNo)
        {
            // Reattaches to a batch that was already placed, without sending anything. It does the
            // same query setup as the other overload, then replays every existing record through
            // ProcessRecord so the amounts and completion state catch up. It always returns true.
            _batchSerialNo = batchSerialNo;

            _recordQueryTool =
                new RecordQueryTool(RecordQueryCondition);
            _recordQueryTool.Request(_internalAcctID);
            RecordList = _recordQueryTool.RecordList;
            _recordQueryTool.RecordChgEvent += RecordQueryToolOnRecordChgEvent;

            foreach (var orderRecordBase in RecordList)
            {
                ProcessRecord(orderRecordBase);
            }
            return true;
        }

        private void SubscribeProxyOnUpdate(object sender, UpdateEventArgs updateEventArgs)
        {
            UpdateQty();
        }

        /// <summary>
        /// Works in four steps: TotalQty, CanSubscriptQty, the required cash, and the redeem
        /// quantities. Each basket scan holds a lock on AllBasketItems. The cash step reads the
        /// CanSubscriptQty set just before it, so the steps must stay in this order.
        /// </summary>
        private void UpdateQty()
        {
            long totalQty = long.MaxValue;  // 可控制总量
            lock (_basket.AllBasketItems)
            {
                foreach (var item in _basket.AllBasketItems)
                {
                    if (item.ReplaceFlag == '1' || item.ReplaceFlag == '0') //可存在退补和必须成分股
                    {
                        if (item.Symbol.SuspendedFlag == 'F') // 停牌无法使用数量控制
                        {
                            if (item.SPosition != null)
                            {
                                // Uses integer division, so UsableQty 2,500 with ExecuteQty 1,000
                                // gives 2. Items with ExecuteQty 0 or without a position leave the
                                // minimum unchanged, and the scan stops once it reaches 0.
                                totalQty = item.ExecuteQty == 0 ? totalQty : Math.Min(totalQty, item.SPosition.UsableQty / item.ExecuteQty); // 只要有一个是0 那么总数量就是0
                            }
                            if (totalQty <= 0)
                                break;
                        }
                    }
                }
            }
            // If no item qualified, the minimum is still long.MaxValue; that value, like a
            // negative one, is stored as 0.
            this.TotalQty = totalQty == long.MaxValue || totalQty < 0 ? 0 : totalQty;
            long cansubscriptqty = long.MaxValue;    // 可申购基准单位数
            long itemUnits;
            long cashLimitedUnits = int.MaxValue;    // 可申购总量

            double gapAmt = 0;    // 跟踪误差总金额
            double basketAmt = 0;    // 一篮子需申购总金额
            lock (_basket.AllBasketItems)
            {
                foreach (var item in _basket.AllBasketItems)
                {
                    if (item.ReplaceFlag == '0') // 必须成分股
                    {
                        if (item.ExecuteBaseQty != 0)
                        {
                            // Uses integer division, so 2,500 shares at 1,000 per unit give 2
                            // units. Negative results are skipped, and if no item sets a value it
                            // stays at long.MaxValue until the cash limit below.
                            itemUnits = item.CanSubscriptQty / item.ExecuteBaseQty;     // T日可申购基准单位量 = T日可申购成分股总量/SOD单份ETF基准成分股数量
                            if (itemUnits >= 0)
                            {
                                cansubscriptqty = Math.Min(cansubscriptqty, itemUnits);
                            }
                        }
                    } else if (item.ReplaceFlag == '1') // 退补替代
                    {
                        // 非10000的，会出现股票回申的话，无法让cansubscriptqty == 0 的情况，故进行额外计算
                        gapAmt += item.CanSubscriptQty * item.Symbol.ClosePrice;                // 退补替代已申购部分的金额
                        basketAmt += item.ExecuteBaseQty * item.Symbol.ClosePrice;        // 一篮子需申购总金额
                    }
                }
            }
            // ETF跟踪误差
            double basketValue = 0;
            if (_etfSymbol.ExchID == '0')
            {
                basketValue = _etfSymbol.CreationRedemptionUnit * _fundSymbol.ClosePrice;
            }
            else if (_etfSymbol.ExchID == '1')
            {
                basketValue = _etfSymbol.NAVperCU;  //  上海就代表的是NAV
            }

            // Per unit, this is how far the flag '1' basket value exceeds the allowed cash share.
            // For example, basketAmt 400,000, MaxCashRatio 0.5 and basketValue 600,000 give a gap
            // of 100,000, and gapAmt 250,000 then allows (int)2.5 = 2 units.
            var gap = basketAmt - _etfSymbol.MaxCashRatio * basketValue;
            if (gap > 0)
            {
                cashLimitedUnits = (int)(gapAmt / gap);
            }

            // When gap is not positive, cashLimitedUnits keeps its int.MaxValue start value and is
            // set to 0 here, so the minimum below makes CanSubscriptQty 0.
            if (cashLimitedUnits == int.MaxValue)
            {
                cashLimitedUnits = 0;
            }
            cansubscriptqty = Math.Min(cansubscriptqty, cashLimitedUnits);

            // 验证当前股票真正可申购量
            while (cansubscriptqty > 0)
            {
                // Steps down one unit at a time until the verification passes or the count reaches
                // 0. Each step rescans the whole basket.
                if (!CanSubscriptQtyVerification(cansubscriptqty))
                {
                    cansubscriptqty--;

                    if (cansubscriptqty == 0)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            this.CanSubscriptQty = cansubscriptqty;

            double mustAmt = 0;         // 必须现金替代总金额（考虑跟踪误差）
            double shortfallCashAmt = 0;     
            lock (_basket.AllBasketItems)
            {
                foreach (BasketItem item in _basket.AllBasketItems)
                {
                    if (item.ReplaceFlag == '2' || item.ReplaceFlag == '4' || item.ReplaceFlag == '3')
                    {
                        mustAmt += item.ApplyCashReplaceAmt * CanSubscriptQty;
                    }
                    else if (item.ReplaceFlag == '1') 
                    {
                        if (item.ExecuteBaseQty * CanSubscriptQty - item.CanSubscriptQty > 0)   // 申购可能会是负值
                        {
                            // Only the shortage beyond the subscribable shares is costed, at the
                            // close price raised by PremiumRate. For example, 3 units of 100
                            // shares against 120 available leave 180, which at price 10 and rate
                            // 0.1 costs 1,980.
                            shortfallCashAmt += item.Symbol.ClosePrice * (1 + item.PremiumRate) * (item.ExecuteBaseQty*CanSubscriptQty - item.CanSubscriptQty);
                            // 退补替代金额*现价折溢价比+ SOD*外延标志 *（SOD单份ETF基准成分股数量* CNAV 单个申赎单位ETF基金份额参考净值CS，若该成份股此前已经申购T日可申购成份股总量）
                        }
                    }
                }
                RequiredUsableAmt = mustAmt + shortfallCashAmt;
                // This adds each item's cash amount once, unscaled, and scales only
                // ExternalTotalAmount, using the order quantity.
                ApplyCashReplaceTotalAmt = _basket.AllBasketItems.Sum(p => p.ApplyCashReplaceAmt) + _etfSymbol.ExternalTotalAmount * _orderQty;
            }

            // 可赎回数量 默认只有成份股能赎回
            // 前面是赎回的可能性，后面是在替换时的情况
            if (_fundPosition != null)
            {
                // For example, 1,500,000 usable + 600,000 opened today − 0 ETF-traded gives
                // 2,100,000 shares, which is 2 whole units of 1,000,000. A zero unit size is
                // logged and gives 0 units.
                this.CanRedeemQty = _fundPosition.UsableQty + _fundPosition.TdOpenQty -
                                    _fundPosition.ETFKnockQty;  
                if (_etfSymbol.CreationRedemptionUnit == 0)
                {
                    GlobalInfo.PlatformProxy.LogErrMsg("_etfSymbol.CreationRedemptionUnit == 0");
                }
                this.CanRedeemUnit = _etfSymbol.CreationRedemptionUnit == 0 ? 0 : CanRedeemQty/_etfSymbol.CreationRedemptionUnit;
                this.SellUsedQty = _fundPosition.UsableQty;  //正常的赎回
            }
            // This runs even without a position; CanRedeemQty is then its earlier value, 0 at
            // first. For example, 3 units of 1,000,000 against 2,100,000 shares give 900,000.
            this.GapQty = _orderQty * _etfSymbol.CreationRedemptionUnit - CanRedeemQty;
        }

        protected long CanSubscriptQty { get; set; }    //可申购数量

        protected long GapQty { get; set; }     //差额数量

        /// <summary>
        /// 已使用卖出量（指强制买入）
        /// </summary>
        protected long SellUsedQty { get; set; }

        /// <summary>
        /// 可赎回总基准单位数
        /// </summary>
        protected long CanRedeemUnit { get; set; }

        protected long CanRedeemQty { get; set; }

        /// <summary>
        /// 可替代股票最小数
        /// </summary>
        protected long TotalQty { get; set; }

        /// <summary>
        /// 比例验证
        /// </summary>
        /// <param name="cansubscriptqty"></param>
        /// <returns></returns>
        private bool CanSubscriptQtyVerification(long cansubscriptqty)
        {
            // Checks whether the count keeps the cash share within MaxCashRatio. A count of 0
            // passes without scanning the basket.
            if (cansubscriptqty == 0)
            {
                return true;
            }
            double mustAmt = 0, totalNetValue;
            lock (_basket.AllBasketItems)
            {
                foreach (BasketItem item in _basket.AllBasketItems)
                {
                    if (item.ReplaceFlag == '1')
                    {
                        // Flag '1' items add the value of their shortage at close price, any short
                        // flag '0' item fails the check outright, and flags '2', '3' and '4' add
                        // their cash amount per unit.
                        if (cansubscriptqty * item.ExecuteBaseQty > item.CanSubscriptQty) 
                            // 此处需考虑在退补替代的情况下,不在成分股里的股票直接申购，在成分股里的股票不可申购会导致现金替代增大
                        {
                            mustAmt += ((cansubscriptqty * item.ExecuteBaseQty - item.CanSubscriptQty) * item.Symbol.ClosePrice);
                        }
                    } else if (item.ReplaceFlag == '0')
                    {
                        if (cansubscriptqty * item.ExecuteBaseQty > item.CanSubscriptQty)
                        {
                            return false;
                        }
                    } else if (item.ReplaceFlag == '2' || item.ReplaceFlag == '3' || item.ReplaceFlag == '4')
                    {
                        mustAmt += cansubscriptqty * item.ApplyCashReplaceAmt;
                    }
                }
            }

            // ETF跟踪误差
            double unitETFNetValue = 0;
            if (_etfSymbol.ExchID == '0')    // 深圳
            {
                unitETFNetValue = _etfSymbol.CreationRedemptionUnit * _fundSymbol.ClosePrice;     //单被基金净值 = CU * 基金csv的closeprice
            }
            else if (_etfSymbol.ExchID == '1')  // 上海
            {
                unitETFNetValue = _etfSymbol.NAVperCU;      // 上海可以直接使用NAV，也可以CUNAV。NAVperCU = NAV * AmtPerCU
            }
            // For example, 2 units at 600,000 give 1,200,000; a mustAmt of 500,000 is a ratio of
            // about 0.417, which passes a MaxCashRatio of 0.5.
            totalNetValue = cansubscriptqty*unitETFNetValue;
            return mustAmt / totalNetValue <= _etfSymbol.MaxCashRatio; //（强制替代成分股现金替代 + 强制替代非成分股现金替代）/申购基准份数SOD * CNAV <= maxcashratio
        }

        public void Dispose()
        {
            if (!_subscribeProxy.IsDisposed)
                _subscribeProxy.Dispose();
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 成交金额
        /// </summary>
        public double TotalReckoningAmt { get; set; }
    }
}
