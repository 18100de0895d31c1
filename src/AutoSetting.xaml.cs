/*
 * A dialog window with two bindable settings, a price-strategy string and an integer withdraw
 * interval, plus OK and Cancel commands. The constructor loads the XAML markup into this instance
 * and then installs the default commands. Those commands set DialogResult to true or false and
 * close the window, so the caller can read which button closed it. ChangeTemplateKey switches the
 * dialog between a buy and a sell template.
 */
using System;
using System.Windows;
using Cubic.Wizard;
using CRootGUI.Common;

namespace ETFArbitragingWindow
{
    /// <summary>
    /// AutoSetting.xaml 的交互逻辑
    /// </summary>
    public class AutoSetting : WindowBase 
    {
        /// <summary>
        /// Two-way by default, so a bound source picks up edits made in the dialog.
        /// </summary>
        public static readonly DependencyProperty PriceStrategyInfoProperty =
            DependencyProperty.Register("PriceStrategyInfo", typeof(string), typeof(AutoSetting),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        /// <summary>
        /// WithdrawInterval defaults to 0 and uses the same two-way, journaled metadata and
        /// ControlBase change callback as the strategy string.
        /// </summary>
        public static readonly DependencyProperty WithdrawIntervalProperty =
            DependencyProperty.Register("WithdrawInterval", typeof(int), typeof(AutoSetting),
                new FrameworkPropertyMetadata(0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    ControlBase.DefaultPropertyChangedCallback));

        bool IsSave { get; set; }

        public string PriceStrategyInfo
        {
            get { return (string)GetValue(PriceStrategyInfoProperty); }
            set { SetValue(PriceStrategyInfoProperty, value); }
        }

        public int WithdrawInterval
        {
            get { return (int)GetValue(WithdrawIntervalProperty); }
            set { SetValue(WithdrawIntervalProperty, value); }
        }

        public AutoSetting()
        {
            
            // The class is not partial and has no generated InitializeComponent, so the markup is
            // loaded here from a relative URI built by XamlHelper.
            Application.LoadComponent(this, CRootGUI.Common.Helpers.XamlHelper.GetRelativeUri("AutoSetting.xaml", UriKind.Relative));
            // The default commands are assigned after loading, and a caller can still replace
            // OKButton or CancelButton with its own command afterwards.
            OKButton = DefaultOKButtonCommand;
            CancelButton = DefaultCancelButtonCommand;
        }

        #region Button

        public static readonly DependencyProperty OKButtonProperty =
            DependencyProperty.Register("OKButton", typeof(IControlCommand), typeof(AutoSetting),
                new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));


        public IControlCommand OKButton
        {
            get { return (IControlCommand)GetValue(OKButtonProperty); }
            set { SetValue(OKButtonProperty, value); }
        }

        public IControlCommand DefaultOKButtonCommand
        {
            get
            {
                string key = "DefaultOKButtonCommand";
                // Each read of this property builds a new ControlCommand. Setting DialogResult to
                // true before closing marks the dialog as confirmed for the caller.
                return new ControlCommand(cc => { DialogResult = true; Window.Close(); }, null, false, key);
            }
        }

        public static readonly DependencyProperty CancelButtonProperty =
            DependencyProperty.Register("CancelButton", typeof(IControlCommand), typeof(AutoSetting),
                new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));

        public IControlCommand CancelButton
        {
            get { return (IControlCommand)GetValue(CancelButtonProperty); }
            set { SetValue(CancelButtonProperty, value); }
        }

        public IControlCommand DefaultCancelButtonCommand
        {
            get
            {
                string key = "CancelButton";
                // Same pattern as the OK command, but it sets DialogResult to false before closing
                // the window.
                return new ControlCommand(cc => { DialogResult = false; Window.Close(); }, null, false, key);
            }
        }
        #endregion


        #region Change Template

        public void ChangeTemplateKey(bool isBuy)
        {
            // TemplateKey is a base-class property. True selects the "Buy" key and false selects
            // "Sell".
            TemplateKey = isBuy ? "Buy" : "Sell";
        }

        #endregion
        
    }
}
