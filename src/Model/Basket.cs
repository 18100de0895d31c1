/*
 * Models the stock leg of an ETF arbitrage as one BasketItem per constituent, built from the ETF
 * constituent list and the account's positions. Order sends the checked, nonzero items as one
 * batch through the owning Arbitrage. Attach then binds each item to its batch line and subscribes
 * to record changes, which update item state, cash replacement and the shown list, and report
 * completion to Arbitrage once every bound item is complete. Auto-fill runs a timer tick that
 * withdraws stale orders or refills fillable ones. AllBasketItems doubles as the lock shared by
 * the tick, Attach and GetAmount.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CRootGUI.Common.Helpers;
using Cubic.Account.Position;
using Cubic.Business;
using Cubic.Trade;
using Cubic.Trade.Tools;
using ETFArbitragingWindow.Annotations;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 股票腿：溢价时买入一篮子成分股，折价时卖出赎回得到的成分股
    /// </summary>
    public class Basket : INotifyPropertyChanged, IDisposable
    {
        #region Fields
        private readonly Arbitrage _arbitrage;
        /// <summary>
        /// Decides whether Order starts auto-fill by itself after a batch is placed.
        /// </summary>
        private readonly bool _isAutoFillDefault;
        private readonly AutoFillTimer _autoFillTimer;
        private string _basketAutoFillPriceStrategy;
        private int _basketWithdrawInterval;
        /// <summary>
        /// Set by AutoFill and read by each tick to push the next due time past the withdraw
        /// interval.
        /// </summary>
        private int _withdrawTimeout;
        private bool _isOnlyShowRunning = true;
        private double _expectedAmt;
        private double _applyCashReplaceAmt;
        private bool _isComplete;
        #endregion

        /// <summary>
        /// bsType 'B' 用申购现金替代金额，'S' 用赎回现金替代金额；撤补默认值取自 ETFArbitrageSetting
        /// </summary>
        internal Basket(Arbitrage arbitrage, char bsType)
        {
            _arbitrage = arbitrage;
            BSType = bsType;
            OrderQty = arbitrage.OrderQty;
            // Any bsType other than 'B' takes the sell-side settings and the redemption cash
            // replacement amounts.
            bool isBuy = bsType == 'B';
            _basketAutoFillPriceStrategy = isBuy ? ETFArbitrageSetting.BuyStockPriceStrategy : ETFArbitrageSetting.SellStockPriceStrategy;
            _basketWithdrawInterval = isBuy ? ETFArbitrageSetting.BuyStockWithdrawInterval : ETFArbitrageSetting.SellStockWithdrawInterval;
            _isAutoFillDefault = isBuy ? ETFArbitrageSetting.IsBuyStkAutoFill : ETFArbitrageSetting.IsSellStkAutoFill;
            _autoFillTimer = new AutoFillTimer(AutoFillTick);

            // BasketItem 的构造会回调 NotifyApplyCashReplaceAmt，集合须先建好
            AllBasketItems = new ObservableCollection<BasketItem>();
            BasketItems = new ObservableCollection<BasketItem>();
            // The position is expected to be an SAcctPosition, because GetRecord is called on it
            // for every constituent.
            var position = arbitrage.CNAcctId.Account.Position as SAcctPosition;
            foreach (var constituent in arbitrage.ETFSymbol.Constituents)
            {
                // The quotation lookup key is the exchange ID followed directly by the stock ID.
                var symbol = BusinessCenter.QuotationCenter.GetSymbol(constituent.ExchID + constituent.StkID);
                AllBasketItems.Add(new BasketItem(this, symbol, (long)constituent.ExecuteQty,
                    position.GetRecord(constituent.StkID, constituent.ExchID), constituent.ReplaceFlag,
                    isBuy ? constituent.ApplyCashReplaceAmt : constituent.RedemptionCashReplaceAmt, constituent.PremiumRate));
            }
            // No batch is attached yet, so every item has a null Item and is shown.
            RefreshShownItems();
        }

        #region Properties
        //全部成分股（亦作锁对象）
        public ObservableCollection<BasketItem> AllBasketItems { get; private set; }

        //显示的成分股
        public ObservableCollection<BasketItem> BasketItems { get; private set; }

        public char BSType { get; private set; }

        //申赎单位数
        public long OrderQty { get; private set; }

        //是否已委托
        public bool IsOrder { get; private set; }

        //申购/赎回已开始
        public bool IsBeginAR
        {
            // Relies on OptStatus being ordered by stage, so any later stage, Stop included,
            // counts as begun.
            get { return _arbitrage.OptStatus >= OptStatus.PurchasingOrRedeeming; }
        }

        //要委托的证券数
        public int DelegateQty
        {
            // Uses the same filter as Order, so it equals the number of lines the next batch would
            // contain.
            get { return AllBasketItems.Count(x => x.IsChecked && x.ExecuteQty > 0); }
        }

        internal BatchOrderProxy OrderProxy { get; private set; }

        public bool IsAutoFill
        {
            get { return _autoFillTimer.IsRunning; }
        }

        public bool IsOnlyShowRunning
        {
            get { return _isOnlyShowRunning; }
            set
            {
                // Rebuilds the shown list even when the value is unchanged.
                _isOnlyShowRunning = value;
                RefreshShownItems();
                OnPropertyChanged();
            }
        }

        public string BasketAutoFillPriceStrategy
        {
            get { return _basketAutoFillPriceStrategy; }
            set
            {
                if (_basketAutoFillPriceStrategy == value)
                    return;
                _basketAutoFillPriceStrategy = value;
                OnPropertyChanged();
            }
        }

        //撤单间隔（秒）
        public int BasketWithdrawInterval
        {
            get { return _basketWithdrawInterval; }
            set
            {
                if (_basketWithdrawInterval == value)
                    return;
                _basketWithdrawInterval = value;
                OnPropertyChanged();
            }
        }

        //预期金额
        public double ExpectedAmt
        {
            get { return _expectedAmt; }
            private set
            {
                _expectedAmt = value;
                OnPropertyChanged();
            }
        }

        //现金替代总额
        public double ApplyCashReplaceAmt
        {
            get { return _applyCashReplaceAmt; }
            private set
            {
                _applyCashReplaceAmt = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        // 预期金额 = Σ 勾选证券的 价格 × 宣告股数
        public void UpdateExpectedAmt()
        {
            // Example: checked items at 10.5 × 1000 and 3.2 × 500 give 10500 + 1600 = 12100;
            // unchecked items add nothing.
            ExpectedAmt = AllBasketItems.Where(x => x.IsChecked).Sum(x => x.Price * x.ExecuteQty);
            // DelegateQty has no setter, so its change is announced here whenever the checked set
            // may have changed.
            OnPropertyChanged("DelegateQty");
        }

        // 现金替代总额 = Σ 各证券的现金替代金额
        public void NotifyApplyCashReplaceAmt()
        {
            // Sums every item, checked or not.
            ApplyCashReplaceAmt = AllBasketItems.Sum(x => x.ApplyCashReplaceAmt);
        }

        internal void RefreshApplyCashReplaceAmt()
        {
            // Shares the AllBasketItems lock with Attach, AutoFillTick and GetAmount.
            lock (AllBasketItems)
            {
                foreach (var item in AllBasketItems)
                    item.UpdateApplyCashReplaceAmt();
            }
        }

        internal void SetPriceStrategy(string strategy)
        {
            // Every item gets the same strategy regardless of its check state.
            foreach (var item in AllBasketItems)
                item.PriceStrategy = strategy;
            UpdateExpectedAmt();
        }

        /// <summary>
        /// 勾选且宣告股数大于 0 的证券按各自价格一次委托；取消或失败时返回 false
        /// </summary>
        internal bool Order()
        {
            // ToList fixes the selection, so the items repriced below are exactly the ones sent.
            var items = AllBasketItems.Where(x => x.IsChecked && x.ExecuteQty > 0).ToList();
            foreach (var item in items)
                item.RefreshPrice();
            UpdateExpectedAmt();
            var proxy = _arbitrage.OrderLeg(Sender.Basket, items.Select(x => new OrderItem
                {
                    BSType = BSType,
                    ExchID = x.Symbol.ExchID,
                    StkID = x.Symbol.TradeCode,
                    OrderQty = x.ExecuteQty,
                    OrderPrice = x.Price
                }).ToList());
            // A null proxy means no batch was placed; nothing is attached and auto-fill is not
            // started.
            if (proxy == null)
                return false;
            Attach(proxy);
            // _isComplete can already be true here, because Attach runs CheckComplete on records
            // present at attach time.
            if (_isAutoFillDefault && !_isComplete)
                AutoFill(BasketWithdrawInterval);
            return true;
        }

        /// <summary>
        /// 接上一个批次：各证券取得自己的委托明细，之后的回报交给 BasketItem.OrderInfoUpdate
        /// </summary>
        internal void Attach(BatchOrderProxy proxy)
        {
            OrderProxy = proxy;
            IsOrder = true;
            lock (AllBasketItems)
            {
                foreach (var item in AllBasketItems)
                {
                    var info = proxy.GetItem(item.Symbol.ExchID, item.Symbol.TradeCode);
                    // An item the batch has no line for keeps Item null, so CheckComplete,
                    // FillOrder and WithdrawOrder pass it over.
                    if (info != null)
                    {
                        item.Item = info;
                        // 已有的回报定出状态（挂单、废单、完成）
                        foreach (var record in info.Records.OrderBy(x => x.OrigSerialNo).ToList())
                            item.OrderInfoUpdate(record);
                    }
                    item.RefreshState();
                    item.UpdateApplyCashReplaceAmt();
                }
            }
            RefreshShownItems();
            // Subscribed only after the replay, so records already present are applied by the loop
            // above rather than by this handler.
            proxy.RecordChgEvent += OrderProxyOnRecordChgEvent;
            CheckComplete();
        }

        // 补单：勾选且可补的证券按所选策略对差额补单
        public void FillOrder(string strategy)
        {
            // ToList fixes the selection before any fill call runs.
            foreach (var item in AllBasketItems.Where(x => x.IsChecked && x.Item != null && x.Item.CanFillOrder()).ToList())
            {
                // Each item is priced by the chosen strategy for its unfilled DiffQty and sent as
                // a limit order.
                item.Item.FillOrder(OrderPriceType.LimitPrice, OrderPrice.GetStrategyPrice(item.Symbol, strategy, BSType, item.Item.DiffQty).Item1.Value, ' ');
                item.LastFillTime = DateTimeHelper.Now;
            }
        }

        public void WithdrawOrder()
        {
            foreach (var item in AllBasketItems.Where(x => x.IsChecked && x.Item != null && x.Item.CanWithdrawOrder()).ToList())
                item.Item.WithdrawOrder();
        }

        /// <summary>
        /// 自动撤补：每秒撤下挂单超过撤单间隔的证券（撤单回报 DS 时由 BasketItem 按自动追价价格补单），
        /// 撤单 withdrawTimeout 秒仍未回报则再撤；自动撤补期间不能改勾选
        /// </summary>
        public void AutoFill(int withdrawTimeout)
        {
            if (IsAutoFill)
                return;
            // A repeat call while running returns above and keeps the first timeout.
            _withdrawTimeout = withdrawTimeout;
            foreach (var item in AllBasketItems)
            {
                item.BeginAutoFill();
                item.IsCheckedChangeEnable = false;
            }
            _autoFillTimer.Start();
            OnPropertyChanged("IsAutoFill");
        }

        public void StopAutoFill()
        {
            if (!IsAutoFill)
                return;
            // The timer stops before items end auto-fill, so a tick already posted finds it
            // stopped and does nothing.
            _autoFillTimer.Stop();
            foreach (var item in AllBasketItems)
                item.EndAutoFill();
            OnPropertyChanged("IsAutoFill");
        }

        private void AutoFillTick()
        {
            lock (AllBasketItems)
            {
                foreach (var item in AllBasketItems)
                {
                    // Only checked, due and unfinished items are handled in a tick.
                    if (!item.IsChecked || !item.IsItemNeedWithdraw() || item.Item.IsComplete)
                        continue;
                    if (item.Item.CanWithdrawOrder())
                    {
                        // 先记时间：同步回报的 DS 补单会把它改为当前时间
                        item.LastFillTime = DateTimeHelper.Now.AddSeconds(_withdrawTimeout - BasketWithdrawInterval);
                        item.Item.WithdrawOrder();
                    }
                    else if (item.Item.CanFillOrder())
                    {
                        item.LastFillTime = DateTimeHelper.Now;
                        item.Item.FillOrder(OrderPriceType.LimitPrice, item.GetAutoFillPrice(), ' ');
                    }
                }
            }
        }

        // 腿金额 = 标准成分股按成交与行情估算，其余证券按现金替代金额
        internal double GetAmount()
        {
            lock (AllBasketItems)
            {
                // Every item counts, checked or not, and items without a batch line pass a null
                // Item to GetLegAmount.
                return AllBasketItems.Sum(x => x.ReplaceFlag == '0' || x.ReplaceFlag == '1'
                    ? Arbitrage.GetLegAmount(x.Symbol, BSType, x.ExecuteQty, x.Item)
                    : x.ApplyCashReplaceAmt);
            }
        }

        private void OrderProxyOnRecordChgEvent(object sender, RecordChgEventArgs e)
        {
            // Only items bound to a batch line are matched, by exchange and trade code; a record
            // for no such item is dropped.
            var item = AllBasketItems.FirstOrDefault(x => x.Item != null && x.Symbol.ExchID == e.Record.ExchID && x.Symbol.TradeCode == e.Record.StkId);
            if (item == null)
                return;
            // Passes the current auto-fill state so the item can refill after a DS record.
            item.OrderInfoUpdate(e.Record, IsAutoFill);
            item.UpdateApplyCashReplaceAmt();
            // Removes just the completed item instead of rebuilding the list.
            if (IsOnlyShowRunning && item.Item.IsComplete)
                BasketItems.Remove(item);
            _arbitrage.RefreshEstimatesRealTimeEarnings();
            CheckComplete();
        }

        // 已委托的证券全部成交即完成
        private void CheckComplete()
        {
            var ordered = AllBasketItems.Where(x => x.Item != null).ToList();
            // With no bound items the leg never completes; _isComplete makes the report to
            // Arbitrage happen once.
            if (_isComplete || ordered.Count == 0 || !ordered.All(x => x.Item.IsComplete))
                return;
            _isComplete = true;
            // Auto-fill stops before Arbitrage is told, so later ticks do nothing.
            StopAutoFill();
            _arbitrage.OrderComplete(Sender.Basket);
        }

        private void RefreshShownItems()
        {
            BasketItems.Clear();
            // An item is hidden only when the filter is on and its batch line is complete.
            foreach (var item in AllBasketItems.Where(x => !IsOnlyShowRunning || x.Item == null || !x.Item.IsComplete))
                BasketItems.Add(item);
        }
        #endregion

        public void Dispose()
        {
            // The timer goes first so no tick runs during teardown, and the handler is detached
            // before the proxy is disposed.
            _autoFillTimer.Dispose();
            if (OrderProxy != null)
            {
                OrderProxy.RecordChgEvent -= OrderProxyOnRecordChgEvent;
                OrderProxy.Dispose();
            }
            foreach (var item in AllBasketItems)
                item.Dispose();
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
