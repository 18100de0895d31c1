/*
 * Holds one constituent line of an ETF basket: its share quantities, order price, selection state,
 * order progress and cash-replacement amount. The constructor subscribes to the position record,
 * then RefreshQty and UpdateApplyCashReplaceAmt recompute the numbers from that record and the
 * basket's OrderQty, and they run again on every position change. Order progress arrives through
 * the Item setter and OrderInfoUpdate, which move Status and lock selection once the batch item is
 * complete. Changes raise PropertyChanged, and IsChecked and the cash amount also call back into
 * the owning Basket so it can update its totals.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Cubic.Account.Position;
using Cubic.Quotation;
using Cubic.Trade;
using CRootGUI.Common.Helpers;

namespace ETFArbitragingWindow.Model
{
    //Basket的List明細
    public class BasketItem : INotifyPropertyChanged, IDisposable
    {
        #region Constructors
        //basket ,sym ,base成分股share, 股票持有資訊, base Qty, 替代旗標
        internal BasketItem(Basket basket, SymbolBase sym,long executebaseQty,SPositionRecord record, char replaceFlag,double applyCashReplaceAmt,double premiumRate)
        {
            _basket = basket;
            Symbol = sym;
            ExecuteBaseQty = executebaseQty;
            ReplaceFlag = replaceFlag;
            SPosition = record;
            // The subscription keeps quantities and cash amount in step with the position; Dispose
            // removes it so the record stops calling into this item.
            SPosition.PositionChanged += SPositionChangedHandler;                        
            PremiumRate = premiumRate;
            _baseApplyCashReplaceAmt = applyCashReplaceAmt;
            // RefreshQty must run first, because UpdateApplyCashReplaceAmt reads ExecuteQty and
            // GapQty.
            RefreshQty();
            UpdateApplyCashReplaceAmt();
            // For flags 2, 3 and 4 the line is locked: IsChecked is cleared before
            // IsCheckedChangeEnable is disabled, since the IsChecked setter ignores writes once
            // changes are disabled, and the cache is cleared so EndAutoFill cannot re-enable it.
            if (!IsOrderQtyLock) return;
            IsAllowQtyModify = false;
            IsChecked = false;
            IsCheckedChangeEnable = false;
            _isCheckEnableCache  = false;
        }
        #endregion

        #region Fields

        /// <summary>
        /// Per-unit cash amount used by flags other than 0 and 1, scaled by the basket's OrderQty.
        /// </summary>
        private double _baseApplyCashReplaceAmt;
        private double _applyCashReplaceAmt;
        private long _gapQty;
        private long _canSubscriptQty;
        private string _priceStrategy;
        private double _price;
        private long _executeQty;
        private bool _isChecked = true;
        private bool _isCheckedChangeEnable = true;
        private bool _isAllowQtyModify = true;
        private double? _lastOrderPrice;
        private BatchOrderProxyItemInfo _item;
        /// <summary>
        /// Set to '1' while an order is working, '2' when the batch item is complete and '3' after
        /// an NF reply.
        /// </summary>
        private char _status = '0';
        private string _itemStatus = "N";
        /// <summary>
        /// Snapshot of IsCheckedChangeEnable taken by BeginAutoFill and restored by EndAutoFill;
        /// every path that locks the line also clears it so the restore keeps the lock.
        /// </summary>
        private  bool _isCheckEnableCache = false;
        /// <summary>
        /// Start of the current withdraw interval that IsItemNeedWithdraw measures from; reset
        /// after each auto fill.
        /// </summary>
        internal DateTime LastFillTime = DateTimeHelper.Now;
        private readonly Basket _basket;
        #endregion

        #region Properties
        //替代旗標,0:不替代, 1:替代下單, 2:替代報酬, 3:Market裡有但Basket裡移除
        //4:替代帳號報酬, 5:為市場有但Basket遺失, 6:為市場有但Basket遺失帳替
        public char ReplaceFlag { get; private set; }
        //base成分股股數
        public long ExecuteBaseQty { get; private set; }
        //交易宣告合約
        public SymbolBase Symbol { get; private set; }
        //部位紀錄
        public SPositionRecord SPosition { get; private set; }

        public double ApplyCashReplaceAmt
        {
            get {return _applyCashReplaceAmt; }
            private set
            {
                if (_applyCashReplaceAmt == value)
                    return;
                _applyCashReplaceAmt = value;
                OnPropertyChanged("ApplyCashReplaceAmt");
            }
        }

        //交易所須需下單股數
        public long GapQty {
            get { return _gapQty; }
            private set
            {
                if (_gapQty == value)
                    return;
                _gapQty = value;
                OnPropertyChanged("GapQty");
            }
        }
        //交易所可供應買進股數
        public long CanSubscriptQty {
            get { return _canSubscriptQty; }
            private set
            {
                if (_canSubscriptQty == value)
                    return;
                _canSubscriptQty = value;
                OnPropertyChanged("CanSubscriptQty");
            }
        }

        //是否勾選交易
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The enable check comes before the equality check, so while changes are disabled
                // any assignment, even to false, is silently dropped.
                if (!IsCheckedChangeEnable) 
					return;
                if (_isChecked == value)
                    return;
                _isChecked = value;
                // The basket recomputes its expected amount before listeners are told of the
                // change.
                _basket.UpdateExpectedAmt();
                OnPropertyChanged("IsChecked");
            }
        }
        //買賣價格策略
        public string PriceStrategy
        {
            get { return _priceStrategy; }
            set
            {
                if (_priceStrategy == value)
                    return;
                _priceStrategy = value;
                // Price depends on the strategy, so a new strategy recalculates it at once.
                RefreshPrice();
                OnPropertyChanged("PriceStrategy");
            }
        }
        //是否允許做IsChecked的變更
        public bool IsCheckedChangeEnable { get { return _isCheckedChangeEnable; }
            internal set
            {
                if (_isCheckedChangeEnable == value)
                    return;
                _isCheckedChangeEnable = value;
                OnPropertyChanged("IsCheckedChangeEnable");
            }
        }
        //買賣價格
        public double Price
        {
            get { return _price; }
            private set
            {
                // No equality guard here, so every RefreshPrice raises a notification even when
                // the price is unchanged.
                _price = value;
                OnPropertyChanged("Price");
            }
        }
        //宣告股數
        public long ExecuteQty { get { return _executeQty; } private set
        {
            if (_executeQty == value)
                return;
            _executeQty = value;
            OnPropertyChanged("ExecuteQty");
        } }
        //是否允許修改股數
        public bool IsAllowQtyModify { get { return _isAllowQtyModify; } private set
        {
            if (_isAllowQtyModify == value)
                return;
            _isAllowQtyModify = value;
            OnPropertyChanged("IsAllowQtyModify");
        } }
        //最近委託價
        public double? LastOrderPrice { get { return _lastOrderPrice; }
            private set
            {
                _lastOrderPrice = value;
                OnPropertyChanged("LastOrderPrice");
            }
        }
        
        public BatchOrderProxyItemInfo Item {
            get { return _item; }
            internal set
            {

                _item = value;
                if (_item != null)
                {
                    // Takes the record with the highest OrigSerialNo among those not in NF; if
                    // there is none, LastOrderPrice keeps its old value.
                    var lastOrder = _item.Records.OrderByDescending(x => x.OrigSerialNo).FirstOrDefault(x => x.StatusCode != "NF");
                    if (lastOrder != null)
                        LastOrderPrice = lastOrder.OrderPrice;
                    // A complete item locks the line with status '2'; an incomplete one only
                    // freezes quantity with status '1'. Assigning null changes no state and only
                    // raises the Item notification.
                    if (_item.IsComplete)
                    {
                        IsChecked = false;
                        IsCheckedChangeEnable = false;
                        _isCheckEnableCache = false;
                        Status = '2';
                    }
                    else
                    {
                        IsAllowQtyModify = false;
                        Status = '1';
                    }                                        
                }
                OnPropertyChanged("Item");
            } }

        public char Status
        {
            get { return _status; }
            internal set
            {
                if (_status == value)
                    return;
                _status =value;
                OnPropertyChanged("Status");
            }
        }

        public string ItemStatus
        {
            get { return _itemStatus; }
            internal set { 
                if(_itemStatus != value)
                {
                    _itemStatus = value;
                    OnPropertyChanged("ItemStatus");
                }
            }
        }

        private bool IsOrderQtyLock
        {
            get { return ReplaceFlag == '2' || ReplaceFlag == '3' || ReplaceFlag == '4'; }
        }

        //Basket 用的溢折價比例
        public double PremiumRate { get; set; }
        #endregion

        #region PrivateMethods

        //重新整理構單資訊
        internal void RefreshPrice()
        {
            Price = OrderPrice.GetStrategyPrice(Symbol, PriceStrategy, _basket.BSType, ExecuteQty).Item1.Value;
        }        

        //刷新可下單的股數
        internal void RefreshQty()
        {
            // Flags 2, 4 and 6 or a 'T' suspended flag give zero; otherwise, for example, base
            // 1000 × OrderQty 3 gives 3000.
            if (ReplaceFlag == '2' || ReplaceFlag == '4' || ReplaceFlag == '6' || Symbol.SuspendedFlag == 'T')
                ExecuteQty = 0;
            else
                ExecuteQty = ExecuteBaseQty * _basket.OrderQty;
            // Locked flags stop here, so CanSubscriptQty and GapQty keep their earlier values,
            // zero when called from the constructor.
            if (IsOrderQtyLock)
                return;
             //公開股數
            if (ReplaceFlag != '2' && ReplaceFlag != '3' && ReplaceFlag != '4' && Symbol.SuspendedFlag == 'F')
            {
                // Shares on hand for the basket, e.g. usable 2000 + today open 500 − ETF knocked
                // 300 = 2200; with 3000 needed, GapQty is 800, and it is 0 whenever holdings cover
                // the need.
                CanSubscriptQty = SPosition.UsableQty + SPosition.TdOpenQty - SPosition.ETFKnockQty ;
                GapQty = Math.Max(0, _basket.OrderQty*ExecuteBaseQty - CanSubscriptQty);
            }
            else
            {
                // Any suspended flag other than 'F' clears both quantities.
                CanSubscriptQty = 0;
                GapQty = 0;
            }                
        }

        internal void RefreshState()
        {
            // A suspended symbol is unchecked before changes are disabled, in the same order as in
            // the constructor.
            if (Symbol.Status == SymbolStatus.Suspended)
            {
                IsChecked = false;
                IsCheckedChangeEnable = false;
                _isCheckEnableCache = false;
            }
            if (_basket.IsOrder)
            {
                IsAllowQtyModify = false;
            }
            // Only a complete item goes on to lock the line with status '2'.
            if (Item == null || !Item.IsComplete) return;
            IsChecked = false;
            IsCheckedChangeEnable = false;
            _isCheckEnableCache = false;
            Status = '2';
        }

        //自動追價價格策略
        internal double GetAutoFillPrice()
        {    
            // Prices the remaining DiffQty with the basket's auto fill strategy; Item must be set
            // before calling.
            return OrderPrice.GetStrategyPrice(Symbol, _basket.BasketAutoFillPriceStrategy, _basket.BSType, Item.DiffQty).Item1.Value;
        }

        //比對追價時間與現在時差 判斷是否可以追價
        internal bool IsItemNeedWithdraw()
        {
            var result = false;
            if (Item != null)
                result = ( DateTimeHelper.Now - LastFillTime).TotalMilliseconds > _basket.BasketWithdrawInterval*1000;
            return result;
        }

        //當此股票的委託回覆後
        internal void OrderInfoUpdate(OrderRecordBase record,bool isAutoFill = false)
        {
            // NS records the order price, NF clears it and sets status '3', and any other code
            // sets status '1'.
            switch (record.StatusCode)
            {
                case "NS":
                    LastOrderPrice = record.OrderPrice;
                    Status = '1';
                    break;
                case "NF":
                    Status = '3';
                    LastOrderPrice = null;
                    break;
                default:
                    Status = '1';
                    break;
            }

            // Completion overrides the status set above with '2' and locks the line.
            if (Item != null && Item.IsComplete)
            {
                IsChecked = false;
                IsCheckedChangeEnable = false;
                _isCheckEnableCache = false;
                Status = '2';                
            }
            else if (Item != null && Item.IsComplete == false)
            {
                if (isAutoFill)
                {
                    // With auto fill on, the rest of the order is refilled when its withdraw (DS)
                    // arrives, and the withdraw interval starts again.
                    if (record.StatusCode == "DS")
                    {
                        // The remainder is sent again as a limit order at the auto fill price.
                        Item.FillOrder(OrderPriceType.LimitPrice, GetAutoFillPrice(), ' ');
                        LastFillTime = DateTimeHelper.Now;
                    }
                }
            }
        }
        #endregion

        internal void BeginAutoFill()
        {
            // Called with EndAutoFill as a pair around an auto fill run, so selection can be
            // restored afterwards.
            _isCheckEnableCache = IsCheckedChangeEnable;
        }

        internal void EndAutoFill()
        {
            IsCheckedChangeEnable = _isCheckEnableCache;
        }

        #region Events
        private void SPositionChangedHandler(object sender, PositionChangeArgs e)
        {
            // Same order as in the constructor, so the cash amount sees fresh quantities.
            RefreshQty();
            UpdateApplyCashReplaceAmt();
        }

        //更新此DataItem的押註現股股款
        internal void UpdateApplyCashReplaceAmt()
        {
            switch (ReplaceFlag)
            {
                case '0':
                    //替代旗標為0且為Basket進入模式則需為委託數量,為Order進入模式則不需AR
                    if (_basket.IsBeginAR)
                    {
                        //Base可下數量 - 下單數量 - 委託成交股數
                        var applyDiffQty = Math.Max(ExecuteQty - (Item == null ? 0 : Item.TotalKnockQty), 0);
                        ApplyCashReplaceAmt = applyDiffQty * Symbol.GetLastPrice();
                    }
                    else
                        ApplyCashReplaceAmt = 0;
                    break;
                case '1':
                    if (_basket.IsBeginAR)
                    {
                        var applyDiffQty = Math.Max(ExecuteQty - (Item == null ? 0 : Item.TotalKnockQty), 0);
                        ApplyCashReplaceAmt = applyDiffQty * Symbol.GetLastPrice();
                    }
                    else
                        ApplyCashReplaceAmt = Math.Max((ExecuteQty - (GapQty + SPosition.UsableQty + SPosition.TdOpenQty - SPosition.ETFKnockQty)) * Symbol.GetLastPrice(), 0);
                    break;
                default:
                    // Other flags scale the base amount, e.g. 10000 × OrderQty 3 = 30000.
                    ApplyCashReplaceAmt = _baseApplyCashReplaceAmt * _basket.OrderQty;
                    break;
            }
            // The basket is notified on every call, even when the amount did not change.
            _basket.NotifyApplyCashReplaceAmt();
        }

        #endregion


        #region INotifyPropertyChanged 成員

        public event PropertyChangedEventHandler PropertyChanged;

        [Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps an unsubscribe between the check and the call
            // from leaving it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public void Dispose()
        {
            // Removes the handler added in the constructor; without this the position record keeps
            // calling this item.
            SPosition.PositionChanged -= SPositionChangedHandler;
        }
    }
}
