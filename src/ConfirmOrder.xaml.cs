/*
 * Shows a confirmation dialog for an arbitrage order, and the caller reads IsSuccess after it
 * closes to learn whether the user confirmed. The (Arbitrage, Sender) constructor picks the
 * premium or discount logo and fills the labels bound to Status, IsBasket, DelegateQty and
 * OrderQty. The caller then assigns Input before the window is first activated. On first
 * activation, OnFirstActived turns each order item into a StockOrderInfo row, adds up TotalAmount
 * and sizes the window to the row count. The OK command sets IsSuccess to true and closes the
 * window, while Cancel only closes it.
 */
using System;
using System.Windows;
using CRootGUI.Common;
using CRootGUI.Common.Database;
using CRootGUI.Common.Helpers;
using Cubic.Business;
using Cubic.Trade;
using Cubic.Wizard;
using System.Collections.ObjectModel;
using ETFArbitragingWindow.Model;
using System.Windows.Controls;

namespace ETFArbitragingWindow
{
    /// <summary>
    /// ConfirmOrder.xaml 的交互逻辑
    /// </summary>
    public class ConfirmOrder : WindowBase
    {
        /// <summary>
        /// The getter is private, so only OnFirstActived reads this value. Assign it before the
        /// window's first activation, because orders set after that are never turned into rows.
        /// </summary>
        public OrderInput Input
        {
            private get; set;
        }

        #region DependencyProperty

        /// <summary>
        /// 总价
        /// </summary>
        public static readonly DependencyProperty TotalAmountProperty = DependencyProperty.Register("TotalAmount", typeof(double), typeof(ConfirmOrder),
            new FrameworkPropertyMetadata(0.0,
            FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        /// <summary>
        /// Holds the sum of price × quantity over all added rows. It builds up from the registered
        /// default of 0.0 and is never reset here.
        /// </summary>
        public double TotalAmount
        {
            get
            {
                return (double)GetValue(TotalAmountProperty);
            }
            set
            {
                SetValue(TotalAmountProperty, value);
            }
        }

        /// <summary>
        /// 申赎标签
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(string), typeof(ConfirmOrder),
          new FrameworkPropertyMetadata(null,
          FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        /// <summary>
        /// Set only by the (Arbitrage, Sender) constructor, and it stays null when the sender
        /// matches no case of its switches.
        /// </summary>
        public string Status
        {
            get
            {
                return (string)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }


        /// <summary>
        /// 是否为篮子申赎
        /// </summary>
        public static readonly DependencyProperty IsBasketProperty = DependencyProperty.Register("IsBasket", typeof(bool), typeof(ConfirmOrder),
          new FrameworkPropertyMetadata(false,
          FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        public bool IsBasket
        {
            get
            {
                return (bool)GetValue(IsBasketProperty);
            }
            set
            {
                SetValue(IsBasketProperty, value);
            }
        }

        /// <summary>
        /// 篮子数量
        /// </summary>
        public static readonly DependencyProperty DelegateQtyProperty = DependencyProperty.Register("DelegateQty", typeof(int), typeof(ConfirmOrder),
          new FrameworkPropertyMetadata(0,
          FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        /// <summary>
        /// Only the Sender.Basket cases assign this, so it keeps 0 for every other sender.
        /// </summary>
        public int DelegateQty
        {
            get
            {
                return (int)GetValue(DelegateQtyProperty);
            }
            set
            {
                SetValue(DelegateQtyProperty, value);
            }
        }


        /// <summary>
        /// 委托数量
        /// </summary>
        public static readonly DependencyProperty OrderQtyProperty = DependencyProperty.Register("OrderQty", typeof(long), typeof(ConfirmOrder),
          new FrameworkPropertyMetadata(0L,
          FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        public long OrderQty
        {
            get
            {
                return (long)GetValue(OrderQtyProperty);
            }
            set
            {
                SetValue(OrderQtyProperty, value);
            }
        }

        /// <summary>
        /// 要委托的所有股票
        /// </summary>
        public static readonly DependencyProperty OrderListProperty = DependencyProperty.Register("OrderList", typeof(ObservableCollection<StockOrderInfo>), typeof(ConfirmOrder),
         new FrameworkPropertyMetadata(null,
         FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, DefaultPropertyChangedCallback));

        public ObservableCollection<StockOrderInfo> OrderList
        {
            get
            {
                return
                    (ObservableCollection<StockOrderInfo>)GetValue(OrderListProperty);
            }
            set
            {
                SetValue(OrderListProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Becomes true only when the OK command runs while Window is non-null. Cancel, or closing
        /// the window any other way, leaves it false.
        /// </summary>
        public bool IsSuccess { get; private set; }

        public ConfirmOrder()
        {
            // The XAML must be loaded here because the chained constructor looks up the logo
            // images by name right after this() returns.
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("ConfirmOrder.xaml", UriKind.Relative));

            OKButtonCommand = DefaultOKButtonCommand;
            CancelButtonCommand = DefaultCancelButtonCommand;
            // Starts as an empty collection so OnFirstActived can Add to it without a null check.
            OrderList = new ObservableCollection<StockOrderInfo>();
            IsSuccess = false;
        }

        public ConfirmOrder(Arbitrage arbitrage, Sender sender)
            : this()
        {
            OrderQty = arbitrage.OrderQty;
            // Any flag other than Premium, not just a discount flag, takes the else branch.
            if (arbitrage.DPFlag == DPFlag.Premium)
            {
                GetElementByName<Image>("DiscountLogo").Visibility = Visibility.Collapsed;
                GetElementByName<Image>("PremiumLogo").Visibility = Visibility.Visible;

                switch (sender)
                {
                    case Sender.Basket:
                        IsBasket = true;
                        Status = "买入股票";
                        // Reads arbitrage.Basket, so this sender needs a non-null Basket, or the
                        // constructor throws.
                        DelegateQty = arbitrage.Basket.DelegateQty;
                        break;
                    case Sender.AROperater:
                        IsBasket = false;
                        Status = "申购";
                        break;
                    case Sender.FundOperater:
                        IsBasket = false;
                        Status = "卖出基金";
                        break;
                    // An unmatched sender leaves IsBasket false and Status null, which are their
                    // registered defaults.
                    default:
                        break;
                }
            }
            else
            {
                GetElementByName<Image>("PremiumLogo").Visibility = Visibility.Collapsed;
                GetElementByName<Image>("DiscountLogo").Visibility = Visibility.Visible;

                switch (sender)
                {
                    case Sender.Basket:
                        IsBasket = true;
                        Status = "卖出股票";
                        DelegateQty = arbitrage.Basket.DelegateQty;
                        break;
                    case Sender.AROperater:
                        IsBasket = false;
                        Status = "赎回";
                        break;
                    case Sender.FundOperater:
                        IsBasket = false;
                        Status = "买入基金";
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void OnFirstActived()
        {
            // With no Input or no order list, no rows are added, TotalAmount stays 0 and the
            // window height is left as it is.
            if (Input != null && Input.OrderList != null)
            {
                foreach (OrderItem orderItem in Input.OrderList)
                {
                    // Null entries are skipped, so they add no row and nothing to the total.
                    if (orderItem == null)
                    {
                        continue;
                    }

                    StockOrderInfo info = new StockOrderInfo();
                    info.MktOrderFlag = orderItem.MktOrderFlag;
                    info.OrderPrice = orderItem.OrderPrice;
                    // The row shows the account ID resolved from the internal account ID, not the
                    // internal one itself.
                    info.AcctID = BusinessCenter.TradeCenter.GetAcctID(orderItem.InternalAcctId);
                    info.BSType = orderItem.BSType;
                    info.OrdQty = orderItem.OrderQty;
                    // The quotation lookup key is the exchange ID joined directly to the stock ID.
                    info.Symbol = BusinessCenter.QuotationCenter.GetSymbol(orderItem.ExchID + orderItem.StkID);

                    // Each item adds its own price times the row's quantity. For example, a price
                    // of 10.5 and a quantity of 200 add 2100.
                    TotalAmount = (double)((ExDouble)TotalAmount + orderItem.OrderPrice * (ExDouble)info.OrdQty);

                    OrderList.Add(info);
                }

                if (Window != null)
                {
                    // Fewer than 10 rows gives 150 + 20 per row, so 3 rows make the window 210
                    // tall. Zero rows, or 10 or more, give a fixed 450.
                    if (OrderList.Count > 0 && OrderList.Count < 10)
                    {
                        Window.Height = 150 + 20 * OrderList.Count;
                    }
                    else
                    {
                        Window.Height = 450;
                    }
                }
            }

            // The base hook runs only after the rows are built, so anything it triggers already
            // sees the filled list.
            base.OnFirstActived();
        }


        #region OKButtonCommand
        public static readonly DependencyProperty OKButtonCommandProperty = DependencyProperty.Register("OKButtonCommand", typeof(IControlCommand), typeof(ConfirmOrder),
            new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));
        public IControlCommand OKButtonCommand
        {
            get
            {
                return (IControlCommand)GetValue(OKButtonCommandProperty);
            }
            set
            {
                SetValue(OKButtonCommandProperty, value);
            }
        }

        /// <summary>
        /// Each get builds a new command object. The constructor stores one of them in
        /// OKButtonCommand.
        /// </summary>
        public IControlCommand DefaultOKButtonCommand
        {
            get
            {
                string key = "DefaultOKButtonCommand";
                return new ControlCommand(cc =>
                {
                    if (Window != null)
                    {
                        // The flag is set before Close so that code running during or after the
                        // close sees the confirmed result.
                        IsSuccess = true;
                        Window.Close();
                    }
                }, null, false, key);
            }
        }

        #endregion

        #region CancelButtonCommand
        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register("CancelButtonCommand", typeof(IControlCommand), typeof(ConfirmOrder),
            new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));
        public IControlCommand CancelButtonCommand
        {
            get
            {
                return (IControlCommand)GetValue(CancelButtonCommandProperty);
            }
            set
            {
                SetValue(CancelButtonCommandProperty, value);
            }
        }

        /// <summary>
        /// Builds a fresh command on each get, like the OK command, and the constructor assigns one
        /// instance.
        /// </summary>
        public IControlCommand DefaultCancelButtonCommand
        {
            get
            {
                string key = "DefaultCancelButtonCommand";
                return new ControlCommand(cc =>
                {
                    if (Window != null)
                    {
                        // Closes without touching IsSuccess, so the caller sees false.
                        Window.Close();
                    }
                }, null, false, key);
            }
        }
        #endregion

    }
}
