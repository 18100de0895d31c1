/*
 * Hosts the arbitrage trade items as an ItemsControl whose default style supplies the template.
 * After the template is applied, it looks up an ArbitragingContent part and carries the ChartInfo
 * and ChartData that describe the chart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 套利交易面板
    /// </summary>
    public class ArbitragingPanel : ItemsControl
    {
        /// <summary>
        /// Null until OnApplyTemplate runs, or if the template has no matching part.
        /// </summary>
        ArbitragingContent MyContent;

        static ArbitragingPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ArbitragingPanel),
                new FrameworkPropertyMetadata(typeof(ArbitragingPanel)));
        }

        public override void OnApplyTemplate()
        {
            // Template.FindName searches this control's template instance; the as-cast gives null
            // if the part is missing or of another type.
            this.MyContent = this.Template.FindName("arbitragingContent", this) as ArbitragingContent;
            base.OnApplyTemplate();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// The change callback is empty, so setting ChartInfo causes no work inside this class.
        /// </summary>
        public static readonly DependencyProperty ChartInfoProperty =
           DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(ArbitragingPanel),
           new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                (x, y) =>
                {

                }));

        /// <summary>
        /// Also has an empty callback; the value is only stored for bindings to read.
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty =
         DependencyProperty.Register("ChartData", typeof(ChartData), typeof(ArbitragingPanel),
         new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
              (x, y) =>
              {
                 
              }));

        public ChartInfo ChartInfo
        {
            get
            {
                return (ChartInfo)GetValue(ChartInfoProperty);
            }
            set
            {
                SetValue(ChartInfoProperty, value);
            }
        }

        public ChartData ChartData
        {
            get
            {
                return (ChartData)GetValue(ChartDataProperty);
            }
            set
            {
                SetValue(ChartDataProperty, value);
            }
        }
    }
}
