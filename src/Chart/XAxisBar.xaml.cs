/*
 * Draws the chart's time axis labels and a movable time label. ArrangeOverride derives the axis
 * geometry in ChartInfo from the arranged size. OnRender draws five fixed hour labels from that
 * geometry, and setting TimeValue moves TimeLabel over the matching slot and shows its time. While
 * loaded, the control listens to the application's ThemesChanged event so it can refresh ChartInfo
 * and redraw.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using CRootGUI.Common;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// Interaction logic for XAxisBar.xaml
    /// </summary>
    public partial class XAxisBar : UserControl
    {
        public static readonly DependencyProperty ChartInfoProperty =
            DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(XAxisBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Changing TimeValue calls SetPosition, so the label follows the value. The default 0
        /// alone never fires the callback.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(int), typeof(XAxisBar), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, new PropertyChangedCallback((x, y) =>
            {
                XAxisBar axis = x as XAxisBar;
                if (axis != null)
                    axis.SetPosition();
            })));
        public XAxisBar()
        {
            // Set before InitializeComponent so that XAML bindings resolve against this control.
            this.DataContext = this;

            this.InitializeComponent();

            // Each bar creates its own ChartInfo, which ArrangeOverride fills in and which
            // OnRender and SetPosition read.
            this.ChartInfo = new ChartInfo();

            this.Loaded += XAxisBar_Loaded;
            this.Unloaded += XAxisBar_Unloaded;
        }

        void XAxisBar_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing lets the application-wide event stop referencing this control while it
            // is out of the tree.
            WPFApplication.Current.ThemesChanged -= Current_ThemesChanged;
        }

        void XAxisBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription when Loaded fires more than
            // once.
            WPFApplication.Current.ThemesChanged -= Current_ThemesChanged;
            WPFApplication.Current.ThemesChanged += Current_ThemesChanged;
        }

        void Current_ThemesChanged(object sender, ThemeChangedArgs e)
        {
            // GetBrush is called before invalidating, so the next OnRender draws with CommonPen
            // under the new theme.
            this.ChartInfo.GetBrush();

            this.InvalidateVisual();
        }

        public ChartInfo ChartInfo
        {
            get { return (ChartInfo)GetValue(ChartInfoProperty); }
            set { SetValue(ChartInfoProperty, value); }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.ChartInfo != null)
            {
                this.ChartInfo.Rect = new Rect(arrangeBounds);
                this.ChartInfo.YAxisInfo.Width = ChartHost.AxisWidth;
                this.ChartInfo.XAxisInfo.Left = this.ChartInfo.YAxisInfo.Width;
                // An axis-width margin is reserved on both sides. Example: width 1000 and
                // AxisWidth 50 give Left 50, Width 900 and PerWidth 3.75.
                this.ChartInfo.XAxisInfo.Width = this.ChartInfo.Rect.Width - this.ChartInfo.YAxisInfo.Width * 2;
                // Dividing by 240 gives one slot for each minute of the four 60-minute quarters
                // that OnRender labels.
                this.ChartInfo.XAxisInfo.PerWidth = this.ChartInfo.XAxisInfo.Width / 240;
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.ChartInfo != null)
            {
                // There are five labels, one for each quarter of the axis, and each quarter is 60
                // minutes. 11:30 and 14:00 sit one quarter apart. Example: width 900 gives a space
                // of 225.
                double space = this.ChartInfo.XAxisInfo.Width / 4;
                double top = 0;

                TextBlock label = new TextBlock();
                label.Text = "09:30";
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The half width of 09:30 is reused to centre all five labels, which share the
                // same hh:mm form.
                double halfWidth = label.DesiredSize.Width / 2;
                // Label k (0 to 4) is drawn at Left plus k quarters, minus that half width, using
                // the brush of ChartInfo's CommonPen.
                DrawingHelper.DrawText(label, new Point(this.ChartInfo.XAxisInfo.Left - halfWidth, top + label.ActualHeight), this.ChartInfo.CommonPen.Brush, drawingContext);

                label.Text = "10:30";
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                DrawingHelper.DrawText(label, new Point(this.ChartInfo.XAxisInfo.Left - halfWidth + space, top + label.ActualHeight), this.ChartInfo.CommonPen.Brush, drawingContext);

                label.Text = "11:30";
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                DrawingHelper.DrawText(label, new Point(this.ChartInfo.XAxisInfo.Left - halfWidth + 2 * space, top + label.ActualHeight), this.ChartInfo.CommonPen.Brush, drawingContext);

                label.Text = "14:00";
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                DrawingHelper.DrawText(label, new Point(this.ChartInfo.XAxisInfo.Left - halfWidth + 3 * space, top + label.ActualHeight), this.ChartInfo.CommonPen.Brush, drawingContext);

                label.Text = "15:00";
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                DrawingHelper.DrawText(label, new Point(this.ChartInfo.XAxisInfo.Left - halfWidth + 4 * space, top + label.ActualHeight), this.ChartInfo.CommonPen.Brush, drawingContext);
            }

            base.OnRender(drawingContext);
        }

        public int TimeValue
        {
            get { return (int)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }

        public void SetPosition()
        {
            // Slot width here is Width divided by the TimeValue list count, not PerWidth, and the
            // two agree only with 240 entries. Example: Width 900, Count 240 and TimeValue 60 give
            // a slot of 3.75 and a left margin of Left + 225 minus half the label width.
            double slotWidth = this.ChartInfo.XAxisInfo.Width / this.ChartInfo.XAxisInfo.TimeValue.Count;
            this.TimeLabel.Margin = new Thickness(this.ChartInfo.XAxisInfo.Left + TimeValue * slotWidth - this.TimeLabel.Width / 2, 0, 0, 0);
            // Indices from 0 to 241 keep the label visible. Outside that range it is hidden,
            // although its margin has already been updated.
            if (TimeValue < 0 || TimeValue > 241)
            {
                this.TimeLabel.Visibility = Visibility.Hidden;
            }
            else
            {
                this.TimeLabel.Visibility = Visibility.Visible;
                // An index at or beyond the list count keeps the label visible but leaves its
                // previous text.
                if (TimeValue < this.ChartInfo.XAxisInfo.TimeValue.Count)
                {
                    DateTime time = this.ChartInfo.XAxisInfo.TimeValue[TimeValue];
                    // ToShortTimeString formats with the current culture's short time pattern.
                    this.TimeLabel.Content = time.ToShortTimeString();
                }
            }
        }
    }
}
