/*
 * A single order line for the fund leg, owned by a FundOperater that supplies the side, the
 * auto-fill strategy and the withdraw interval. Its price comes from a strategy applied to the
 * full OrderQty, or from a fixed value that the next strategy assignment replaces. Once a batch is
 * attached, Item holds the broker line, and OrderInfoUpdate refills the unfilled difference after
 * a DS record while auto-fill runs. LastFillTime marks the last fill or withdraw so
 * IsItemNeedWithdraw can time the next one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CRootGUI.Common.Helpers;
using Cubic.Quotation;
using Cubic.Trade;
using ETFArbitragingWindow.Annotations;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 基金腿的委托行
    /// </summary>
    public class FundItem : INotifyPropertyChanged
    {
        private readonly FundOperater _fundOperater;
        private bool _isChecked = true;
        private string _priceStrategy;
        private bool _isFixedPrice;
        private double _price;
        private BatchOrderProxyItemInfo _item;
        /// <summary>
        /// Set at construction, so an order placed more than one interval later is already due on
        /// the first auto-fill tick.
        /// </summary>
        internal DateTime LastFillTime = DateTimeHelper.Now;

        internal FundItem(FundOperater fundOperater, SymbolBase symbol, long orderQty)
        {
            _fundOperater = fundOperater;
            Symbol = symbol;
            OrderQty = orderQty;
        }

        public SymbolBase Symbol { get; private set; }

        //委托股数
        public long OrderQty { get; private set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        //价格策略；设置后按策略定价
        public string PriceStrategy
        {
            get { return _priceStrategy; }
            set
            {
                _priceStrategy = value;
                // Any assignment, even of the same strategy, drops a fixed price and reprices at
                // once.
                _isFixedPrice = false;
                RefreshPrice();
                OnPropertyChanged();
            }
        }

        public double Price
        {
            get { return _price; }
            private set
            {
                _price = value;
                OnPropertyChanged();
            }
        }

        public BatchOrderProxyItemInfo Item
        {
            get { return _item; }
            internal set
            {
                _item = value;
                OnPropertyChanged();
            }
        }

        //指定价格
        internal void SetFixedPrice(double price)
        {
            _isFixedPrice = true;
            Price = price;
        }

        internal void RefreshPrice()
        {
            if (!_isFixedPrice)
                Price = OrderPrice.GetStrategyPrice(Symbol, PriceStrategy, _fundOperater.BSType, OrderQty).Item1.Value;
        }

        internal double GetAutoFillPrice()
        {
            // Prices only the remaining DiffQty rather than OrderQty, so Item must already be set.
            return OrderPrice.GetStrategyPrice(Symbol, _fundOperater.FundAutoFillPriceStrategy, _fundOperater.BSType, Item.DiffQty).Item1.Value;
        }

        internal bool IsItemNeedWithdraw()
        {
            // Example: a 5 s interval with the last fill 6 s ago gives 6000 > 5000, so due;
            // exactly 5000 ms is not yet due.
            return (DateTimeHelper.Now - LastFillTime).TotalMilliseconds > _fundOperater.FundWithdrawInterval * 1000;
        }

        // 自动撤补时，撤单回报 DS 后按自动追价价格补足差额
        internal void OrderInfoUpdate(OrderRecordBase record, bool isAutoFill)
        {
            // Needs auto-fill running, a DS status and an incomplete line; any other record
            // changes nothing here.
            if (isAutoFill && record.StatusCode == "DS" && !Item.IsComplete)
            {
                Item.FillOrder(OrderPriceType.LimitPrice, GetAutoFillPrice(), ' ');
                LastFillTime = DateTimeHelper.Now;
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
