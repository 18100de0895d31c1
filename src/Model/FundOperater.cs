/*
 * Models the fund leg of an ETF arbitrage as one FundItem whose quantity is the order units times
 * the creation and redemption unit. Order prices the line, sends it through the owning Arbitrage
 * and calls Attach, which binds the batch line, subscribes to record changes and checks
 * completion. Each record passes to the FundItem for a possible refill, refreshes the shown list
 * and estimated earnings, and may report completion once. Auto-fill is a timer tick that withdraws
 * a line pending longer than FundWithdrawInterval, or fills it when nothing can be withdrawn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CRootGUI.Common.Helpers;
using Cubic.Trade;
using Cubic.Trade.Tools;
using ETFArbitragingWindow.Annotations;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 基金腿：溢价时卖出申购得到的基金，折价时买入要赎回的基金（申赎单位数 × 最小申赎单位）
    /// </summary>
    public class FundOperater : INotifyPropertyChanged, IDisposable
    {
        private readonly Arbitrage _arbitrage;
        private readonly FundItem _fundItem;
        private readonly bool _isAutoFillDefault;
        private readonly AutoFillTimer _autoFillTimer;
        private string _fundAutoFillPriceStrategy;
        private int _fundWithdrawInterval;
        private bool _isOnlyShowRunning = true;
        private bool _isComplete;

        internal FundOperater(Arbitrage arbitrage, char bsType)
        {
            _arbitrage = arbitrage;
            BSType = bsType;
            bool isBuy = bsType == 'B';
            _fundAutoFillPriceStrategy = isBuy ? ETFArbitrageSetting.BuyFundPriceStrategy : ETFArbitrageSetting.SellFundPriceStrategy;
            _fundWithdrawInterval = isBuy ? ETFArbitrageSetting.BuyFundWithdrawInterval : ETFArbitrageSetting.SellFundWithdrawInterval;
            _isAutoFillDefault = isBuy ? ETFArbitrageSetting.IsBuyFundAutoFill : ETFArbitrageSetting.IsSellFundAutoFill;
            _autoFillTimer = new AutoFillTimer(AutoFillTick);
            // Example: 3 units × a CreationRedemptionUnit of 1,000,000 gives 3,000,000 fund
            // shares.
            _fundItem = new FundItem(this, arbitrage.FundSymbol, arbitrage.OrderQty * arbitrage.ETFSymbol.CreationRedemptionUnit);
            // FundItems holds the single line while it is shown; RefreshShownItems empties or
            // refills it.
            FundItems = new ObservableCollection<FundItem> { _fundItem };
        }

        #region Properties
        //显示的委托行
        public ObservableCollection<FundItem> FundItems { get; private set; }

        public char BSType { get; private set; }

        public bool IsOrder { get; private set; }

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
                _isOnlyShowRunning = value;
                RefreshShownItems();
                OnPropertyChanged();
            }
        }

        public string FundAutoFillPriceStrategy
        {
            get { return _fundAutoFillPriceStrategy; }
            set
            {
                if (_fundAutoFillPriceStrategy == value)
                    return;
                _fundAutoFillPriceStrategy = value;
                OnPropertyChanged();
            }
        }

        //撤单间隔（秒）
        public int FundWithdrawInterval
        {
            get { return _fundWithdrawInterval; }
            set
            {
                if (_fundWithdrawInterval == value)
                    return;
                _fundWithdrawInterval = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Methods
        // isPrice 时按指定价格，否则按价格策略
        internal void SetPrice(bool isPrice, double price, string strategy)
        {
            // A fixed price stays until a strategy is assigned again.
            if (isPrice)
                _fundItem.SetFixedPrice(price);
            else
                _fundItem.PriceStrategy = strategy;
        }

        internal bool Order()
        {
            _fundItem.RefreshPrice();
            var lines = new List<OrderItem>();
            // An unchecked line still calls OrderLeg, with an empty list.
            if (_fundItem.IsChecked)
            {
                lines.Add(new OrderItem
                    {
                        BSType = BSType,
                        ExchID = _fundItem.Symbol.ExchID,
                        StkID = _fundItem.Symbol.TradeCode,
                        OrderQty = _fundItem.OrderQty,
                        OrderPrice = _fundItem.Price
                    });
            }
            var proxy = _arbitrage.OrderLeg(Sender.FundOperater, lines);
            if (proxy == null)
                return false;
            Attach(proxy);
            // Attach may already have marked the leg complete, in which case auto-fill is skipped.
            if (_isAutoFillDefault && !_isComplete)
                AutoFill();
            return true;
        }

        internal void Attach(BatchOrderProxy proxy)
        {
            OrderProxy = proxy;
            IsOrder = true;
            // Unlike Basket, no existing records are replayed; Item stays null if the batch has no
            // fund line.
            _fundItem.Item = proxy.GetItem(_fundItem.Symbol.ExchID, _fundItem.Symbol.TradeCode);
            RefreshShownItems();
            proxy.RecordChgEvent += OrderProxyOnRecordChgEvent;
            CheckComplete();
        }

        public void FillOrder(string strategy)
        {
            if (!_fundItem.IsChecked || _fundItem.Item == null || !_fundItem.Item.CanFillOrder())
                return;
            // Priced for the unfilled DiffQty with the chosen strategy, as a limit order.
            _fundItem.Item.FillOrder(OrderPriceType.LimitPrice, OrderPrice.GetStrategyPrice(_fundItem.Symbol, strategy, BSType, _fundItem.Item.DiffQty).Item1.Value, ' ');
            // Restarts the withdraw timer, so auto-fill waits a full interval after this fill.
            _fundItem.LastFillTime = DateTimeHelper.Now;
        }

        public void WithdrawOrder()
        {
            if (_fundItem.IsChecked && _fundItem.Item != null && _fundItem.Item.CanWithdrawOrder())
                _fundItem.Item.WithdrawOrder();
        }

        /// <summary>
        /// 自动撤补：每秒检查，挂单超过撤单间隔即撤单，撤单回报 DS 后由 FundItem 按自动追价价格补单
        /// </summary>
        public void AutoFill()
        {
            if (IsAutoFill)
                return;
            // Unlike Basket.AutoFill, the checkbox stays editable and there is no separate
            // withdraw timeout: after a withdraw the line is due again one interval later.
            _autoFillTimer.Start();
            OnPropertyChanged("IsAutoFill");
        }

        public void StopAutoFill()
        {
            if (!IsAutoFill)
                return;
            _autoFillTimer.Stop();
            OnPropertyChanged("IsAutoFill");
        }

        private void AutoFillTick()
        {
            var info = _fundItem.Item;
            // Due means more than FundWithdrawInterval seconds since LastFillTime.
            if (!_fundItem.IsChecked || info == null || info.IsComplete || !_fundItem.IsItemNeedWithdraw())
                return;
            // 先记时间：同步回报的 DS 补单会再改为当前时间
            _fundItem.LastFillTime = DateTimeHelper.Now;
            if (info.CanWithdrawOrder())
                info.WithdrawOrder();
            else if (info.CanFillOrder())
                info.FillOrder(OrderPriceType.LimitPrice, _fundItem.GetAutoFillPrice(), ' ');
        }

        internal double GetAmount()
        {
            // Values the full order quantity, passing a null Item when no batch line is bound.
            return Arbitrage.GetLegAmount(_fundItem.Symbol, BSType, _fundItem.OrderQty, _fundItem.Item);
        }

        private void OrderProxyOnRecordChgEvent(object sender, RecordChgEventArgs e)
        {
            // 本批次只有基金一行
            if (_fundItem.Item == null)
                return;
            // Records are not matched by symbol; each one goes to the single fund line.
            _fundItem.OrderInfoUpdate(e.Record, IsAutoFill);
            // Unlike Basket, the shown list is recomputed on every record.
            RefreshShownItems();
            _arbitrage.RefreshEstimatesRealTimeEarnings();
            CheckComplete();
        }

        private void CheckComplete()
        {
            if (_isComplete || _fundItem.Item == null || !_fundItem.Item.IsComplete)
                return;
            // Marked once so the completion report to Arbitrage happens only one time.
            _isComplete = true;
            StopAutoFill();
            _arbitrage.OrderComplete(Sender.FundOperater);
        }

        // 只显示未完成的委托行
        private void RefreshShownItems()
        {
            // Example: with the filter on and the line complete, isShown is false and the list is
            // cleared; turning the filter off re-adds the line once.
            bool isShown = !IsOnlyShowRunning || _fundItem.Item == null || !_fundItem.Item.IsComplete;
            if (isShown && FundItems.Count == 0)
                FundItems.Add(_fundItem);
            else if (!isShown && FundItems.Count > 0)
                FundItems.Clear();
        }
        #endregion

        public void Dispose()
        {
            // Disposing the timer first means no tick runs against the batch while it is detached
            // and disposed.
            _autoFillTimer.Dispose();
            if (OrderProxy != null)
            {
                OrderProxy.RecordChgEvent -= OrderProxyOnRecordChgEvent;
                OrderProxy.Dispose();
            }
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
