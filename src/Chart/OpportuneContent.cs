/*
 * Places opportunity markers along a chart's time axis. OpportunePanel is an ItemsControl whose
 * template holds an OpportuneContent named myContent, and each render of the panel invalidates
 * that canvas. The canvas's OnRender then moves every OpportuneItem child to the x position of its
 * OpportuneTime within ChartInfo.XAxisInfo.TimeValue, with the item standing on the bottom of the
 * y axis. Items whose time is not in that list are hidden rather than removed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ETFArbitragingWindow.Model;

namespace ETFArbitragingWindow.Chart
{
    public class OpportuneContent : Canvas
    {
        /// <summary>
        /// Marked AffectsRender, so assigning a different ChartInfo re-runs OnRender. Changes made
        /// inside the same ChartInfo object do not, and those rely on OpportunePanel.OnRender
        /// invalidating this canvas.
        /// </summary>
        public static readonly DependencyProperty ChartInfoProperty =
            DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(OpportuneContent), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback((x, y) =>
            {
            })));

        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ChartData), typeof(OpportuneContent), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));

        public ChartInfo ChartInfo
        {
            get { return (ChartInfo)GetValue(ChartInfoProperty); }
            set { SetValue(ChartInfoProperty, value); }
        }

        public ChartData ChartData
        {
            get { return (ChartData)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Positioning happens here rather than in ArrangeOverride: each child gets Canvas.Left and
        /// Canvas.Top from its time's index, and the canvas then arranges children at those
        /// coordinates. Nothing is moved until ChartInfo is set and at least one child exists.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (this.InternalChildren.Count > 0 && this.ChartInfo != null)
            {
                for (int i = 0; i < this.InternalChildren.Count; i++)
                {
                    // Each child is treated as an OpportuneItem. Its OpportuneTime must equal a
                    // TimeValue entry exactly, down to seconds and ticks, to be found.
                    OpportuneItem item = this.InternalChildren[i] as OpportuneItem;
                    if (ChartInfo.XAxisInfo.TimeValue.Contains(item.OpportuneTime))
                    {
                        // IndexOf returns the first match, so duplicate times in TimeValue all map
                        // to the earliest slot.
                        int timeIndex = ChartInfo.XAxisInfo.TimeValue.IndexOf(item.OpportuneTime);
                        // Example: Left 40, PerWidth 3.75 and index 60 give x = 265. An item 12
                        // wide is then shifted to 259, so it is centred on its tick.
                        double x = ChartInfo.XAxisInfo.Left + timeIndex * ChartInfo.XAxisInfo.PerWidth;
                        x -= (item.ActualWidth / 2);
                        // Subtracting the item's height puts its bottom edge on the y axis bottom.
                        // ActualHeight comes from the item's last layout pass.
                        double top = ChartInfo.YAxisInfo.Bottom - item.ActualHeight;
                        item.SetValue(Canvas.LeftProperty, x);
                        item.SetValue(Canvas.TopProperty, top);
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden stops the item being drawn while it stays in the collection. A
                        // later render shows it again if its time appears in TimeValue.
                        item.Visibility = Visibility.Hidden;
                    }
                }
            }

            base.OnRender(dc);
        }
    }

    /// <summary>
    /// 机会点
    /// </summary>
    public class OpportuneItem : Control
    {
        /// <summary>
        /// Template part named Arrow, fetched in OnApplyTemplate.
        /// </summary>
        private System.Windows.Shapes.Path MyPath;
        public static readonly DependencyProperty ChartInfoProperty =
            DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(OpportuneItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));

        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ChartData), typeof(OpportuneItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));

        /// <summary>
        /// The DateTime.Now default is evaluated once, when the static fields initialize. Every
        /// item without an explicit time therefore shares that same moment.
        /// </summary>
        public static readonly DependencyProperty OpportuneTimeProperty =
            DependencyProperty.Register("OpportuneTime", typeof(DateTime), typeof(OpportuneItem), new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Defaults to Premium when not set.
        /// </summary>
        public static readonly DependencyProperty DPFlagProperty =
            DependencyProperty.Register("DPFlag", typeof(DPFlag), typeof(OpportuneItem), new FrameworkPropertyMetadata(DPFlag.Premium, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));

        /// <summary>
        /// Class OpportuneItem Constructor.
        /// </summary>
        public OpportuneItem()
        {
            // Makes the item its own data context, so bindings resolve against OpportuneTime,
            // DPFlag and the other properties here.
            this.DataContext = this;
        }

        static OpportuneItem()
        {
            // Points the default style key at this type, so WPF looks up a theme style keyed by
            // OpportuneItem to supply its template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OpportuneItem), new FrameworkPropertyMetadata(typeof(OpportuneItem)));
        }

        public override void OnApplyTemplate()
        {
            // Expects the template to contain a Path named Arrow. That path is given the item as
            // its data context, so its bindings read the item's properties.
            this.MyPath = this.GetTemplateChild("Arrow") as System.Windows.Shapes.Path;
            this.MyPath.DataContext = this;
            base.OnApplyTemplate();
        }

        public ChartInfo ChartInfo
        {
            get { return (ChartInfo)GetValue(ChartInfoProperty); }
            set { SetValue(ChartInfoProperty, value); }
        }

        public ChartData ChartData
        {
            get { return (ChartData)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime OpportuneTime
        {
            get { return (DateTime)GetValue(OpportuneTimeProperty); }
            set { SetValue(OpportuneTimeProperty, value); }
        }

        /// <summary>
        /// 折价(Discount)或溢价(premium)
        /// </summary>
        public DPFlag DPFlag
        {
            get { return (DPFlag)GetValue(DPFlagProperty); }
            set { SetValue(DPFlagProperty, value); }
        }


        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }
    }

    /// <summary>
    /// Items host that triggers marker placement. Its template must contain an OpportuneContent
    /// named myContent, which OnRender invalidates so that marker positions follow the panel's
    /// redraws.
    /// </summary>
    public class OpportunePanel : ItemsControl
    {
        public static readonly DependencyProperty ChartInfoProperty =
            DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(OpportunePanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));

        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ChartData), typeof(OpportunePanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
            })));
        static OpportunePanel()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OpportunePanel), new FrameworkPropertyMetadata(typeof(OpportunePanel)));
        }

        public ChartInfo ChartInfo
        {
            get { return (ChartInfo)GetValue(ChartInfoProperty); }
            set { SetValue(ChartInfoProperty, value); }
        }

        public ChartData ChartData
        {
            get { return (ChartData)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // MyContent stays null until the template is applied, or when myContent is absent or
            // is not an OpportuneContent. In that case rendering goes on without repositioning.
            if (this.MyContent != null)
            {
                this.MyContent.InvalidateVisual();
            }

            base.OnRender(drawingContext);
        }

        private OpportuneContent MyContent
        {
            get;
            set;
        }

        public override void OnApplyTemplate()
        {
            // FindName searches the applied template's name scope, with this panel as the
            // templated parent.
            this.MyContent = this.Template.FindName("myContent", this) as OpportuneContent;

            base.OnApplyTemplate();
        }
    }
}
