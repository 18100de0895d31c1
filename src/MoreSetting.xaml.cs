/*
 * Dialog window for ETF arbitrage trading options. It covers buy and sell price strategies and
 * withdraw intervals for stocks and funds, auto-fill flags, allowed premium and discount
 * differences, and confirmation and alert switches. Each option is a plain property that raises
 * OnPropertyChanged, so bindings in MoreSetting.xaml stay in step. The constructor loads that XAML
 * and wires the OK and Cancel commands. These commands set DialogResult to true or false and then
 * close the window. Nothing here persists the values; they live only on this instance until the
 * caller reads them.
 */
using System.Windows;
using System.Windows.Controls;
using Cubic.Wizard;
using CRootGUI.Common.Helpers;

namespace ETFArbitragingWindow
{
    /// <summary>
    /// MoreSetting.xaml 的交互逻辑
    /// </summary>
    public class MoreSetting : WindowBase
    {
        #region 属性
        /// <summary>
        /// Backing fields keep their type defaults until assigned: null for the strategy strings, 0
        /// for intervals and differences, false for flags.
        /// </summary>
        private string _buyFundPriceStrategy;
        private string _sellStockPriceStrategy;
        private string _sellFundPriceStrategy;
        private int _buyStockWithdrawInterval;
        private int _buyFundWithdrawInterval;
        private int _sellStockWithdrawInterval;
        private int _sellFundWithdrawInterval;
        private bool _isBuyStkAutoFill;
        private bool _isSellStkAutoFill;
        private bool _isBuyFundAutoFill;
        private bool _isSellFundAutoFill;
        private string _buyStockPriceStrategy;
        private double _premiumDiff;
        private double _discountDiff;
        private bool _isDelegationConfirm;
        private bool _isEnableDiscountAlert;
        private bool _isEnablePremiumAlert;

        /// <summary>
        /// The XAML is loaded before the commands are assigned. Each assignment passes through the
        /// DefaultControlCommandChangedCallback registered with the dependency properties below.
        /// </summary>
        public MoreSetting()
        {
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("MoreSetting.xaml", System.UriKind.Relative));
            OKButton = DefaultOKButtonCommand;
            CancelButton = DefaultCancelButtonCommand;
        }

        /// <summary>
        /// 买入 股票价格策略
        /// </summary>
        public string BuyStockPriceStrategy
        {
            get { return _buyStockPriceStrategy; }
            set
            {
                // The equality guard skips the change notification when the value is unchanged.
                // String == compares contents ordinally, and null equals null.
                if (_buyStockPriceStrategy == value) return;
                _buyStockPriceStrategy = value;
                OnPropertyChanged("BuyStockPriceStrategy");
            }
        }

        /// <summary>
        /// 买入 基金价格策略
        /// </summary>
        public string BuyFundPriceStrategy
        {
            get { return _buyFundPriceStrategy; }
            set
            {
                if (_buyFundPriceStrategy == value) return;
                _buyFundPriceStrategy = value;
                OnPropertyChanged("BuyFundPriceStrategy");
            }
        }

        /// <summary>
        /// 卖出 股票价格策略
        /// </summary>
        public string SellStockPriceStrategy
        {
            get { return _sellStockPriceStrategy; }
            set
            {
                if (_sellStockPriceStrategy == value) return;
                _sellStockPriceStrategy = value;
                OnPropertyChanged("SellStockPriceStrategy");
            }
        }
        /// <summary>
        /// 卖出 基金价格策略
        /// </summary>
        public string SellFundPriceStrategy
        {
            get { return _sellFundPriceStrategy; }
            set
            {
                if (_sellFundPriceStrategy == value) return;
                _sellFundPriceStrategy = value;
                OnPropertyChanged("SellFundPriceStrategy");
            }
        }

        /// <summary>
        /// 买入 股票撤单时间
        /// </summary>
        public int BuyStockWithdrawInterval
        {
            get { return _buyStockWithdrawInterval; }
            set
            {
                // No range check is made, so zero or negative intervals are stored and announced
                // like any other value.
                if (_buyStockWithdrawInterval == value) return;
                _buyStockWithdrawInterval = value;
                OnPropertyChanged("BuyStockWithdrawInterval");
            }
        }

        /// <summary>
        /// 买入 基金撤单时间
        /// </summary>
        public int BuyFundWithdrawInterval
        {
            get { return _buyFundWithdrawInterval; }
            set
            {
                if (_buyFundWithdrawInterval == value) return;
                _buyFundWithdrawInterval = value;
                OnPropertyChanged("BuyFundWithdrawInterval");
            }
        }

        /// <summary>
        /// 卖出 股票撤单时间
        /// </summary>
        public int SellStockWithdrawInterval
        {
            get { return _sellStockWithdrawInterval; }
            set
            {
                if (_sellStockWithdrawInterval == value) return;
                _sellStockWithdrawInterval = value;
                OnPropertyChanged("SellStockWithdrawInterval");
            }
        }

        /// <summary>
        /// 卖出 基金撤单时间
        /// </summary>
        public int SellFundWithdrawInterval
        {
            get { return _sellFundWithdrawInterval; }
            set
            {
                if (_sellFundWithdrawInterval == value) return;
                _sellFundWithdrawInterval = value;
                OnPropertyChanged("SellFundWithdrawInterval");
            }
        }

        /// <summary>
        /// 买入 股票自动补足
        /// </summary>
        public bool IsBuyStkAutoFill
        {
            get { return _isBuyStkAutoFill; }
            set
            {
                // Every flag setter follows the same guard-then-notify pattern, so bindings see
                // one notification per real change.
                if (_isBuyStkAutoFill == value) return;
                _isBuyStkAutoFill = value;
                OnPropertyChanged("IsBuyStkAutoFill");
            }
        }

        /// <summary>
        /// 卖出 股票自动补足
        /// </summary>
        public bool IsSellStkAutoFill
        {
            get { return _isSellStkAutoFill; }
            set
            {
                if (_isSellStkAutoFill == value) return;
                _isSellStkAutoFill = value;
                OnPropertyChanged("IsSellStkAutoFill");
            }
        }

        /// <summary>
        /// 买入 基金自动补足
        /// </summary>
        public bool IsBuyFundAutoFill
        {
            get { return _isBuyFundAutoFill; }
            set
            {
                if (_isBuyFundAutoFill == value) return;
                _isBuyFundAutoFill = value;
                OnPropertyChanged("IsBuyFundAutoFill");
            }
        }

        /// <summary>
        /// 卖出 基金自动补足
        /// </summary>
        public bool IsSellFundAutoFill
        {
            get { return _isSellFundAutoFill; }
            set
            {
                if (_isSellFundAutoFill == value) return;
                _isSellFundAutoFill = value;
                OnPropertyChanged("IsSellFundAutoFill");
            }
        }

        /// <summary>
        /// 溢价允许差
        /// </summary>
        public double PremiumDiff
        {
            // Returns the stored value as is; the property itself applies no rounding or range
            // limit.
            get
            {
                return _premiumDiff;
            }
            // Unlike the other setters, this one has no equality guard, so every assignment raises
            // PropertyChanged even when the value is the same.
            set
            {
                _premiumDiff = value;
                OnPropertyChanged("PremiumDiff");
            }
        }

        /// <summary>
        /// 折价允许差
        /// </summary>
        public double DiscountDiff
        {
            get
            {
                return _discountDiff;
            }
            set
            {
                // Exact double equality is used. Assigning NaN always notifies, because NaN never
                // equals itself, while 0.0 and -0.0 count as equal and are skipped.
                if (_discountDiff == value) return;
                _discountDiff = value;
                OnPropertyChanged("DiscountDiff");
            }
        }

        /// <summary>
        /// 申购赎回二次确认
        /// </summary>
        public bool IsDelegationConfirm
        {
            get { return _isDelegationConfirm; }
            set
            {
                // Toggles whether subscriptions and redemptions ask for a second confirmation; the
                // property only stores the choice.
                if (_isDelegationConfirm == value) return;
                _isDelegationConfirm = value;
                OnPropertyChanged("IsDelegationConfirm");
            }
        }

        /// <summary>
        /// 开启折价提示
        /// </summary>
        public bool IsEnableDiscountAlert
        {
            get
            {
                return _isEnableDiscountAlert;
            }
            set
            {
                if (_isEnableDiscountAlert == value) return;
                _isEnableDiscountAlert = value;
                OnPropertyChanged("IsEnableDiscountAlert");
            }
        }

        /// <summary>
        /// 开启溢价提示
        /// </summary>
        public bool IsEnablePremiumAlert
        {
            get
            {
                return _isEnablePremiumAlert;
            }
            set
            {
                if (_isEnablePremiumAlert == value) return;
                _isEnablePremiumAlert = value;
                OnPropertyChanged("IsEnablePremiumAlert");
            }
        }

        /// <summary>
        /// Stored as a dependency property so XAML can bind to the command. SetValue rejects values
        /// that are not IControlCommand, because of the type used at registration.
        /// </summary>
        public IControlCommand OKButton
        {
            get { return (IControlCommand)GetValue(OKButtonProperty); }
            set { this.SetValue(OKButtonProperty, value); }
        }

        /// <summary>
        /// Registration passes DefaultControlCommandChangedCallback, so each change of OKButton,
        /// including the one in the constructor, reaches that callback.
        /// </summary>
        public static readonly DependencyProperty OKButtonProperty =
            DependencyProperty.Register("OKButton", typeof(IControlCommand), typeof(MoreSetting), new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));

        /// <summary>
        /// Each read builds a new ControlCommand rather than returning a cached one. The
        /// constructor reads this property once.
        /// </summary>
        public IControlCommand DefaultOKButtonCommand
        {
            get
            {
                const string key = "DefaultOKButtonCommand";
                return new ControlCommand(
                    cc =>
                    {
                        // DialogResult is set before Close so that the result is in place when the
                        // window shuts. Setting it to true marks the dialog as accepted.
                        DialogResult = true;
                        Window.Close();
                    }
                    , null, false, key);
            }
        }

        public IControlCommand CancelButton
        {
            get { return (IControlCommand)GetValue(CancelButtonProperty); }
            set { this.SetValue(CancelButtonProperty, value); }
        }

        /// <summary>
        /// Registered the same way as OKButtonProperty, with the same change callback.
        /// </summary>
        public static readonly DependencyProperty CancelButtonProperty =
            DependencyProperty.Register("CancelButton", typeof(IControlCommand), typeof(MoreSetting), new FrameworkPropertyMetadata(DefaultControlCommandChangedCallback));

        /// <summary>
        /// Mirrors DefaultOKButtonCommand, but sets DialogResult to false. Its key is
        /// "CancelButton" rather than a "Default…" name.
        /// </summary>
        public IControlCommand DefaultCancelButtonCommand
        {
            get
            {
                const string key = "CancelButton";
                return new ControlCommand(
                    cc =>
                    {
                        DialogResult = false;
                        Window.Close();
                    }
                    , null, false, key);
            }
        }
        #endregion
    }

}
