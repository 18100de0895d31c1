/*
 * An overlay control that draws crosshair lines (XFocusLine, YFocusLine) and a price label over a
 * chart. Setting MousePoint calls MoveElement. If the point lies outside the axis rectangle taken
 * from ChartInfo, MoveElement hides the label. Otherwise it positions the lines and the label
 * through their margins and turns the point's Y into price text using MyChartData. The vertical
 * line is placed from TimeValue, not from the mouse X. MoveElement reads ChartInfo without a null
 * check, so ChartInfo has to be assigned before the first MousePoint change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ETFArbitragingWindow.Chart.ChartBasic
{
    /// <summary>
    /// 辅助层-用于显示十字线及Label
    /// </summary>
    public partial class HelpLayer : UserControl
    {
        /// <summary>
        /// The default (0,0) does not fire the callback. Each later change runs MoveElement
        /// synchronously.
        /// </summary>
        public static readonly DependencyProperty MousePointProperty =
        DependencyProperty.Register("MousePoint", typeof(Point), typeof(HelpLayer),
        new FrameworkPropertyMetadata(new Point(0, 0),
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
        new PropertyChangedCallback((x, y) => { HelpLayer layer = x as HelpLayer; layer.MoveElement(); })));

        public Point MousePoint
        {
            get { return (Point)GetValue(MousePointProperty); }
            set { SetValue(MousePointProperty, value); }
        }

        public HelpLayer()
        {
            InitializeComponent();
            // Setting these elements' DataContext to the control itself lets bindings in their
            // markup resolve against this control's properties instead of an inherited context.
            XFocusLine.DataContext = this;
            YFocusLine.DataContext = this;
            PriceVolumnLabel.DataContext = this;
        }

        /// <summary>
        /// 更新辅助线的Margin、Label的价格及时间
        /// </summary>
        public void MoveElement()
        {
            // The bounds are inclusive, so a point exactly on Left, Right, Top or Bottom counts as
            // inside. When the point is outside, only ShowLabel changes and the lines keep their
            // last margins.
            if (MousePoint.X < ChartInfo.XAxisInfo.Left || MousePoint.X > ChartInfo.XAxisInfo.Right || MousePoint.Y < ChartInfo.YAxisInfo.Top || MousePoint.Y > ChartInfo.YAxisInfo.Bottom)
            {
                ShowLabel = Visibility.Collapsed;
            }
            else
            {
                ShowLabel = Visibility.Visible;

                // For the horizontal line, the left and right margins both equal the axis Left and
                // the top margin is the mouse Y.
                XFocusLine.Margin = new Thickness(ChartInfo.XAxisInfo.Left, MousePoint.Y, ChartInfo.XAxisInfo.Left, 0);

                // The vertical line sits at x = Left + TimeValue * PerWidth; for example, Left 50,
                // TimeValue 3 and PerWidth 4 give 62. Its bottom margin of ActualHeight minus
                // Bottom makes it span from the axis Top to Bottom.
                YFocusLine.Margin = new Thickness(ChartInfo.XAxisInfo.Left + TimeValue * ChartInfo.XAxisInfo.PerWidth, ChartInfo.YAxisInfo.Top, 0, this.ActualHeight - ChartInfo.YAxisInfo.Bottom);

                // Centers the label on the mouse Y by subtracting half its Height, which relies on
                // the label having an explicit Height.
                PriceVolumnLabel.Margin = new Thickness(0, MousePoint.Y - PriceVolumnLabel.Height / 2, 0, 0);

                // Without chart data, the label text keeps its previous value.
                if (MyChartData != null)
                {
                    // Screen Y grows downward, so points above MidHeight give prices above Middle.
                    // Example: Middle 10, MidHeight 100, mouse Y 80.6 truncated to 80, and
                    // PerHeightOfValue 0.01 give 10 + 20 * 0.01 = 10.2. A Decimal of 3 builds "F3"
                    // and yields "10.200".
                    double price = MyChartData.Middle + (ChartInfo.YAxisInfo.MidHeight - (int)MousePoint.Y) * ChartInfo.YAxisInfo.PerHeightOfValue;
                    YAxisValue = price.ToString(string.Format("F{0}", MyChartData.Decimal));
                }
            }
        }

        #region DependencyProperties

        /// <summary>
        /// ChartInfo and MyChartData have no change callbacks, so replacing them takes effect only
        /// on the next MousePoint change.
        /// </summary>
        public static readonly DependencyProperty ChartInfoProperty = DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(HelpLayer),
        new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public ChartInfo ChartInfo
        {
            get { return (ChartInfo)GetValue(ChartInfoProperty); }
            set { SetValue(ChartInfoProperty, value); }
        }

        public static readonly DependencyProperty MyChartDataProperty = DependencyProperty.Register("MyChartData", typeof(ChartData), typeof(HelpLayer),
        new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public ChartData MyChartData
        {
            get { return (ChartData)GetValue(MyChartDataProperty); }
            set { SetValue(MyChartDataProperty, value); }
        }

        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register("ShowLabel", typeof(Visibility), typeof(HelpLayer),
        new FrameworkPropertyMetadata(Visibility.Collapsed,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public Visibility ShowLabel
        {
            get { return (Visibility)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public static readonly DependencyProperty ShowFocusLineProperty = DependencyProperty.Register("ShowFocusLine", typeof(Visibility), typeof(HelpLayer),
        new FrameworkPropertyMetadata(Visibility.Collapsed,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public Visibility ShowFocusLine
        {
            get { return (Visibility)GetValue(ShowFocusLineProperty); }
            set { SetValue(ShowFocusLineProperty, value); }
        }

        public static readonly DependencyProperty YAxisValueProperty = DependencyProperty.Register("YAxisValue", typeof(string), typeof(HelpLayer),
        new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public string YAxisValue
        {
            get { return (string)GetValue(YAxisValueProperty); }
            set { SetValue(YAxisValueProperty, value); }
        }

        /// <summary>
        /// TimeValue counts PerWidth steps from the axis Left. Changing it does not move the
        /// vertical line until MoveElement runs again.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty = DependencyProperty.Register("TimeValue", typeof(int), typeof(HelpLayer),
        new FrameworkPropertyMetadata(0,
        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public int TimeValue
        {
            get { return (int)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }

        #endregion
    }
}
