/*
 * Draws one arbitrage trade on a price chart as a templated control. It places an ellipse at the
 * trade's minute and price, puts a profit label with an arrow above or below it, and adds a
 * draggable execution button joined to the ellipse by a line, with a detail panel that appears
 * while the pointer is over the button. Price changes show or hide the whole item, and ChartInfo
 * or ChartData changes invalidate measure. Profit changes set ProfitFlag and call ResetPosition,
 * which every arrange pass also runs. ResetPosition computes the ellipse position into left/top,
 * then places the button at that point plus the offsets leftDiff/topDiff. The drag handler edits
 * those same offsets, so a dragged button keeps its place relative to the ellipse through later
 * layouts. Nothing is positioned until OnApplyTemplate has found the named parts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using ETFArbitragingWindow.Model;
using System;
using CRootGUI.Common.Utils;
using CRootGUI.Common;
using ETFArbitragingWindow.Extended;
namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 套利交易信息
    /// </summary>
    public class ArbitragingItem : ButtonBase
    {
        /// <summary>
        /// 多开
        /// </summary>
        public int dupNo;
        /// <summary>
        /// 详情面板与执行按钮的间距
        /// </summary>
        private double detailGap = 5;
        /// <summary>
        /// 箭头高度
        /// </summary>
        private double arrowHeight = 15;
        /// <summary>
        /// 拖拉距离
        /// </summary>
        public double topDiff = -45;
        /// <summary>
        /// 拖拉距离
        /// </summary>
        private double leftDiff = -45;

        /// <summary>
        /// Top-left of the ellipse in canvas coordinates, written by ResetPosition and read by the
        /// drag handler to turn offsets back into button positions.
        /// </summary>
        private double left;
        private double top;
        /// <summary>
        /// Current top-left of the execution button, shared by ResetPosition, the drag handler and
        /// SetDetailPosition.
        /// </summary>
        private double buttonLeft;
        public double buttonTop;
        /// <summary>
        /// Backing field for Arbitrage; the setter below also rebinds several dependency properties
        /// to it.
        /// </summary>
        private Arbitrage _arbitrage;

        public ArbitragingItem()
        {
            // Bindings without an explicit source then resolve against this control's own
            // properties.
            this.DataContext = this;
        }
        #region PROT
        /// <summary>
        /// Hides the item when Price is 0 or NaN; a hidden item is skipped by ResetPosition. A null
        /// Price falls through to Visible, but ResetPosition still leaves the parts unplaced
        /// because it needs a value.
        /// </summary>
        public static readonly DependencyProperty PriceProperty =
          DependencyProperty.Register("Price", typeof(double?), typeof(ArbitragingItem),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal
              , (x, y) =>
              {
                  ArbitragingItem item = x as ArbitragingItem;
                  if (item.Price == 0)
                  {
                      item.Visibility = Visibility.Hidden;
                  }
                  else if (item.Price.HasValue && double.IsNaN(item.Price.Value))
                  {
                      item.Visibility = Visibility.Hidden;
                  }
                  else
                      item.Visibility = Visibility.Visible;
              }));

        /// <summary>
        /// A new ChartInfo only invalidates measure; the resulting layout pass reaches
        /// ArrangeOverride, which repositions everything from the new axis info.
        /// </summary>
        public static readonly DependencyProperty ChartInfoProperty =
            DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(ArbitragingItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, (x, y) =>
            {
                ArbitragingItem item = x as ArbitragingItem;
                item.InvalidateMeasure();
            }));

        /// <summary>
        /// Same as ChartInfo: ChartData supplies Middle for the vertical mapping, so a change
        /// forces a re-layout.
        /// </summary>
        public static readonly DependencyProperty ChartDataProperty =
           DependencyProperty.Register("ChartData", typeof(ChartData), typeof(ArbitragingItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal
               , (x, y) =>
               {
                   ArbitragingItem item = x as ArbitragingItem;
                   item.InvalidateMeasure();
               }));

        /// <summary>
        /// 优化状态
        /// </summary>
        public static readonly DependencyProperty OptStatusProperty =
        DependencyProperty.Register("OptStatus", typeof(OptStatus), typeof(ArbitragingItem), new FrameworkPropertyMetadata(OptStatus.Stop, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public static readonly DependencyProperty DPFlagProperty =
        DependencyProperty.Register("DPFlag", typeof(DPFlag), typeof(ArbitragingItem), new FrameworkPropertyMetadata(DPFlag.Premium, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Profit's sign picks the flag, the label side and the brush, so the callback relayouts at
        /// once. Example: Profit -0.3 gives 'D', and ResetPosition moves the label below the
        /// ellipse.
        /// </summary>
        public static readonly DependencyProperty ProfitProperty =
        DependencyProperty.Register("Profit", typeof(double), typeof(ArbitragingItem),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, (d, e) =>
        {
            ArbitragingItem item = d as ArbitragingItem;
            if (item.Profit > 0)
                item.ProfitFlag = 'U';
            else if (item.Profit < 0)
                item.ProfitFlag = 'D';
            else
                item.ProfitFlag = 'A';
            item.ResetPosition();
        }));

        /// <summary>
        /// Red is only the default; ResetPosition overwrites it with Red or LightGreen on every run
        /// according to the profit sign.
        /// </summary>
        public static readonly DependencyProperty ProfitBrushProperty =
        DependencyProperty.Register("ProfitBrush", typeof(Brush), typeof(ArbitragingItem),
        new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public static readonly DependencyProperty ArbitrageNoProperty =
        DependencyProperty.Register("ArbitrageNo", typeof(int), typeof(ArbitragingItem), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Filled one-way from the Arbitrage's property of the same name once Arbitrage is set.
        /// </summary>
        public static readonly DependencyProperty EstimatesRealTimeEarningsProperty =
        DependencyProperty.Register("EstimatesRealTimeEarnings", typeof(double), typeof(ArbitragingItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        public static readonly DependencyProperty CostProperty =
       DependencyProperty.Register("Cost", typeof(double), typeof(ArbitragingItem), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));

        /// <summary>
        /// Default 'A' matches the default Profit of 0.0, which the Profit callback would also map
        /// to 'A'.
        /// </summary>
        public static readonly DependencyProperty ProfitFlagProperty =
       DependencyProperty.Register("ProfitFlag", typeof(char), typeof(ArbitragingItem), new FrameworkPropertyMetadata('A', FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal));
        #endregion

        /// <summary>
        /// Template parts, null until OnApplyTemplate runs; most methods below guard only on
        /// MyEllipse before using all of them.
        /// </summary>
        Ellipse MyEllipse;
        ExecutionButton MyExecutionButton;
        Line MyLine;
        Arrow MyArrow;
        TextBlock MyTextBlock;
        Border MyDetailPanel;

        #region 初始化时间和类型
        /// <summary>
        /// Only year through minute is used when placing the ellipse; seconds and smaller are
        /// dropped.
        /// </summary>
        public DateTime TradeTime { get; set; }

        public char ArbiType { get; set; }
        #endregion

        public bool isFirst = true;

        /// <summary>
        /// Points the default style lookup at this type, so the theme style for ArbitragingItem
        /// supplies the template with the named parts.
        /// </summary>
        static ArbitragingItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ArbitragingItem),
                new FrameworkPropertyMetadata(typeof(ArbitragingItem)));
        }

        /// <summary>
        /// Looks up each part by name with an as-cast. MyDetailPanel and MyExecutionButton are
        /// dereferenced right away, so the template must contain both with these names and types,
        /// or this throws.
        /// </summary>
        public override void OnApplyTemplate()
        {
            MyEllipse = this.GetTemplateChild("myellipse") as Ellipse;

            MyDetailPanel = this.GetTemplateChild("detailPanel") as Border;
            // The panel starts hidden and is shown only while the pointer is over the execution
            // button.
            MyDetailPanel.Visibility = Visibility.Hidden;

            MyLine = this.GetTemplateChild("myline") as Line;
            MyExecutionButton = this.GetTemplateChild("myexecutionbutton") as ExecutionButton;

            // Dragging the button changes only its offsets from the ellipse; the ellipse itself
            // never moves by mouse.
            MyExecutionButton.DragDelta += MyExecutionButton_DragDelta;
            MyExecutionButton.MouseEnter += MyExecutionButton_MouseEnter;
            MyExecutionButton.MouseLeave += MyExecutionButton_MouseLeave;
            MyExecutionButton.MouseDoubleClick += MyExecutionButton_MouseDoubleClick;
            MyArrow = this.GetTemplateChild("myarror") as Arrow;
            MyTextBlock = this.GetTemplateChild("mytextblock") as TextBlock;
            base.OnApplyTemplate();
        }

        private void MyExecutionButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Calls ButtonBase.OnClick directly, bypassing the empty override below, so Click and
            // any Command fire only on a double-click of the execution button.
            base.OnClick();
        }

        /// <summary>
        /// Left empty so the ButtonBase's own mouse and keyboard click handling raises no Click
        /// event.
        /// </summary>
        protected override void OnClick()
        {
        }

        void MyExecutionButton_MouseLeave(object sender, MouseEventArgs e)
        {
            MyDetailPanel.Visibility = Visibility.Hidden;
            // Drops the item back to the normal stacking level that the mouse-enter handler
            // raised.
            this.SetValue(Panel.ZIndexProperty, 0);
        }

        void MyExecutionButton_MouseEnter(object sender, MouseEventArgs e)
        {
            MyDetailPanel.Visibility = Visibility.Visible;

            // Lifts this item, and so its detail panel, above sibling items in the host panel
            // while hovered.
            this.SetValue(Panel.ZIndexProperty, 100000);

            SetDetailPosition();
        }

        /// <summary>
        /// Reads buttonLeft/buttonTop as last set by ResetPosition or a drag, so it must run after
        /// one of them has positioned the button.
        /// </summary>
        private void SetDetailPosition()
        {
            double panelLeft = 0;
            double panelTop = 0;
            // The panel opens to the right and below the button, with a gap of detailGap, and
            // flips to the left or above when it would cross the plot's right or bottom edge.
            double panelRight = this.buttonLeft + this.MyExecutionButton.Width + this.detailGap + this.MyDetailPanel.Width;
            // Example: buttonLeft 400, button width 60, gap 5, panel width 150, Right 580 gives
            // 615 > 580, so panelLeft = 400 - 5 - 150 = 245.
            if (panelRight > this.ChartInfo.XAxisInfo.Right)
            {
                panelLeft = this.buttonLeft - this.detailGap - this.MyDetailPanel.Width;
            }
            else
            {
                panelLeft = this.buttonLeft + this.MyExecutionButton.Width + this.detailGap;
            }

            double panelBottom = buttonTop + this.MyExecutionButton.Height + this.detailGap + this.MyDetailPanel.Height;
            // Example: buttonTop 200, button height 20, gap 5, panel height 80, Bottom 280 gives
            // 305 > 280, so panelTop = 200 - 5 - 80 = 115.
            if (panelBottom > this.ChartInfo.YAxisInfo.Bottom)
            {
                panelTop = this.buttonTop - this.detailGap - this.MyDetailPanel.Height;
            }
            else
            {
                panelTop = this.buttonTop + this.MyExecutionButton.Height + this.detailGap;
            }

            this.MyDetailPanel.SetValue(Canvas.LeftProperty, panelLeft);
            this.MyDetailPanel.SetValue(Canvas.TopProperty, panelTop);
        }

        /// <summary>
        /// Adds the drag delta to the stored offsets and rebuilds the button position from the
        /// ellipse's left/top. When a clamp bites, it rewrites the offset to match the clamped
        /// spot, so dragging back moves the button at once. Example: left 10 and leftDiff -45 give
        /// buttonLeft -35, clamped to 0 with leftDiff = -10.
        /// </summary>
        private void MyExecutionButton_DragDelta(object sender, DragDeltaEventArgs e)
        {

            this.leftDiff += e.HorizontalChange;
            this.topDiff += e.VerticalChange;

            buttonLeft = left + this.leftDiff;
            buttonTop = top + this.topDiff;

            if (buttonLeft < 0)
            {
                buttonLeft = 0;
                leftDiff = -left;
            }

            // Keeps the whole button inside the plot's right edge, not just its left side.
            if (buttonLeft > this.ChartInfo.XAxisInfo.Right - MyExecutionButton.Width)
            {
                buttonLeft = this.ChartInfo.XAxisInfo.Right - MyExecutionButton.Width;
                leftDiff = buttonLeft - left;
            }

            if (buttonTop < 0)
            {
                buttonTop = 0;
                topDiff = -top;
            }

            if (buttonTop > this.ChartInfo.YAxisInfo.Bottom - MyExecutionButton.Height)
            {
                buttonTop = this.ChartInfo.YAxisInfo.Bottom - MyExecutionButton.Height;
                topDiff = buttonTop - top;
            }

            MyExecutionButton.SetValue(Canvas.LeftProperty, buttonLeft);
            MyExecutionButton.SetValue(Canvas.TopProperty, buttonTop);

            // Only the button end of the connecting line moves; the ellipse end stays where
            // ResetPosition put it.
            MyLine.X2 = buttonLeft + MyExecutionButton.Width / 2;
            MyLine.Y2 = buttonTop + MyExecutionButton.Height / 2;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// 隐藏指定页面元素
        /// </summary>
        private void HideElement()
        {
            // Only MyEllipse is null-checked; the other parts are used on the assumption that
            // OnApplyTemplate found them as well.
            if (MyEllipse != null)
            {
                MyEllipse.Visibility = Visibility.Hidden;
                MyLine.Visibility = Visibility.Hidden;
                MyExecutionButton.Visibility = Visibility.Hidden;
                MyArrow.Visibility = Visibility.Hidden;
                MyTextBlock.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 显示指定页面元素
        /// </summary>
        private void ShowElement()
        {
            if (MyEllipse != null)
            {
                MyEllipse.Visibility = Visibility.Visible;
                MyLine.Visibility = Visibility.Visible;
                MyExecutionButton.Visibility = Visibility.Visible;
                MyArrow.Visibility = Visibility.Visible;
                MyTextBlock.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Every arrange pass repositions all parts before the base arrange, so any layout change
        /// (resize, new axis info) redraws the trade in place.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.ResetPosition();
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// 重置交易券位置
        /// </summary>
        public void ResetPosition()
        {
            // Does nothing before both chart objects are set or while the item is hidden or
            // collapsed, for example after Price went to 0 or NaN.
            if (this.ChartInfo != null && this.ChartData != null && this.Visibility == Visibility.Visible)
            {
                if (MyEllipse != null)
                {
                    if (this.Price != null)
                    {
                        ///设置左偏移
                        this.MyEllipse.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                        // Truncates to the minute so it can be compared with axis minutes.
                        // Example: 10:31:47 becomes 10:31:00.
                        DateTime time = new DateTime(this.TradeTime.Year, this.TradeTime.Month, this.TradeTime.Day, this.TradeTime.Hour, this.TradeTime.Minute, 0);

                        int index = 0;
                        // TimeValue must hold at least one minute; an empty axis throws here.
                        // Earlier trades pin to the first slot.
                        if (time < this.ChartInfo.XAxisInfo.TimeValue[0])//说明这个值小于时间轴里最小的值
                        {
                            index = 0;
                        }
                        else if (time > this.ChartInfo.XAxisInfo.TimeValue[this.ChartInfo.XAxisInfo.TimeValue.Count - 1])//这个值大于最大的值
                        {
                            // Trades after the last axis minute pin to the last slot.
                            index = this.ChartInfo.XAxisInfo.TimeValue.Count - 1;
                        }
                        else
                        {
                            // A minute inside the range but missing from the axis (the midday
                            // break) takes the next axis minute.
                            index = this.ChartInfo.XAxisInfo.TimeValue.FindIndex(x => x >= time);
                        }
                        // Centers the ellipse horizontally on its minute slot. Example: Left 50,
                        // index 30, PerWidth 2, ellipse width 10 gives 50 + 60 - 5 = 105.
                        left = this.ChartInfo.XAxisInfo.Left + index * this.ChartInfo.XAxisInfo.PerWidth - this.MyEllipse.DesiredSize.Width / 2;
                        // Prices above Middle map upward from MidHeight. Example: MidHeight 150,
                        // Middle 3.00, Price 3.02, PerValueOfHeight 1000, height 10 gives 150 - 20
                        // - 5 = 125.
                        top = this.ChartInfo.YAxisInfo.MidHeight + (this.ChartData.Middle - this.Price.Value) * this.ChartInfo.YAxisInfo.PerValueOfHeight - this.MyEllipse.DesiredSize.Height / 2;

                        // The four clamps keep the ellipse within 0..Right - Width horizontally
                        // and 0..Bottom - Height vertically.
                        if (left < 0)
                        {
                            left = 0;
                        }
                        if (left > this.ChartInfo.XAxisInfo.Right - this.MyEllipse.Width)
                        {
                            left = this.ChartInfo.XAxisInfo.Right - this.MyEllipse.Width;
                        }

                        if (top < 0)
                        {
                            top = 0;
                        }
                        if (top > this.ChartInfo.YAxisInfo.Bottom - this.MyEllipse.Height)
                        {
                            top = this.ChartInfo.YAxisInfo.Bottom - this.MyEllipse.Height;
                        }

                        MyEllipse.SetValue(Canvas.LeftProperty, left);
                        MyEllipse.SetValue(Canvas.TopProperty, top);

                        // Measured now so DesiredSize.Height is current for the label and arrow
                        // placement below.
                        MyTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        // Non-negative profit puts the label above the ellipse with room for the
                        // arrow; negative profit puts it below.
                        if (this.Profit.GreaterThanOrEqual(0))
                        {
                            // Example: top 20, arrowHeight 15, text height 14 gives yOfText -9,
                            // clamped to 0, and then arrowLength = 20 - 14 = 6.
                            double yOfText = top - arrowHeight - MyTextBlock.DesiredSize.Height;
                            if (yOfText < 0)
                                yOfText = 0;
                            ProfitBrush = Brushes.Red;
                            MyTextBlock.SetValue(Canvas.LeftProperty, left);
                            MyTextBlock.SetValue(Canvas.TopProperty, yOfText);

                            double arrowLength = top - (yOfText + MyTextBlock.DesiredSize.Height);

                            if (arrowLength < 0)
                                arrowLength = 0;

                            // An arrow shorter than one unit is hidden rather than drawn as a dot.
                            if (arrowLength < 1)
                            {
                                MyArrow.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                MyArrow.Visibility = Visibility.Visible;
                            }

                            // The arrow runs vertically from the ellipse's horizontal center up to
                            // the bottom of the label.
                            MyArrow.X1 = left + MyEllipse.Width / 2;
                            MyArrow.Y1 = top;
                            MyArrow.X2 = left + MyEllipse.Width / 2;
                            MyArrow.Y2 = top - arrowLength;
                        }
                        else
                        {
                            // Below the ellipse the label is pulled up to stay above Bottom, which
                            // can shrink the arrow to nothing.
                            double yOfText = top + MyEllipse.Height + arrowHeight;
                            if (yOfText + MyTextBlock.DesiredSize.Height > this.ChartInfo.YAxisInfo.Bottom)
                            {
                                yOfText = this.ChartInfo.YAxisInfo.Bottom - MyTextBlock.DesiredSize.Height;
                            }

                            ProfitBrush = Brushes.LightGreen;
                            MyTextBlock.SetValue(Canvas.LeftProperty, left);
                            MyTextBlock.SetValue(Canvas.TopProperty, yOfText);

                            // If the Bottom clamp pushed the label onto the ellipse, this goes
                            // negative and is zeroed just below.
                            double arrowLength = yOfText - (top + MyEllipse.Height);

                            if (arrowLength < 0)
                                arrowLength = 0;

                            if (arrowLength < 1)
                            {
                                MyArrow.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                MyArrow.Visibility = Visibility.Visible;
                            }

                            // The arrow runs vertically from the ellipse's bottom edge down to the
                            // top of the label.
                            MyArrow.X1 = left + MyEllipse.Width / 2;
                            MyArrow.Y1 = top + MyEllipse.Height;
                            MyArrow.X2 = left + MyEllipse.Width / 2;
                            MyArrow.Y2 = top + MyEllipse.Height + arrowLength;
                        }

                        // The button sits at the ellipse position plus the stored offsets, which
                        // start at -45/-45 (up and to the left). The clamps below rewrite the
                        // offsets the same way the drag handler does, so both paths stay
                        // consistent.
                        buttonLeft = left + leftDiff;
                        buttonTop = top + topDiff;

                        if (buttonLeft < 0)
                        {
                            buttonLeft = 0;
                            leftDiff = -left;
                        }

                        var right = this.ChartInfo.XAxisInfo.Right;
                        var bottom = this.ChartInfo.YAxisInfo.Bottom;
                        if (buttonLeft > right - MyExecutionButton.Width)
                        {
                            buttonLeft = right - MyExecutionButton.Width;
                            leftDiff = buttonLeft - left;
                        }

                        if (buttonTop < 0)
                        {
                            buttonTop = 0;
                            topDiff = -top;
                        }

                        if (buttonTop > bottom - MyExecutionButton.Height)
                        {
                            buttonTop = bottom - MyExecutionButton.Height;
                            topDiff = buttonTop - top;
                        }

                        MyExecutionButton.SetValue(Canvas.LeftProperty, buttonLeft);
                        MyExecutionButton.SetValue(Canvas.TopProperty, buttonTop);

                        // The connecting line runs from the ellipse's center to the button's
                        // center.
                        MyLine.X1 = left + MyEllipse.Width / 2;
                        MyLine.Y1 = top + MyEllipse.Height / 2;

                        MyLine.X2 = buttonLeft + MyExecutionButton.Width / 2;
                        MyLine.Y2 = buttonTop + MyExecutionButton.Height / 2;

                        MyDetailPanel.Visibility = Visibility.Visible;//若隐藏或者消失了的话，测量值会为NaN值
                        // Because it is set back to Hidden immediately, every ResetPosition leaves
                        // the panel hidden, even while the pointer is still over the button.
                        MyDetailPanel.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// 价格
        /// </summary>
        public double? Price
        {
            get
            {
                return (double?)GetValue(PriceProperty);
            }
            set
            {
                SetValue(PriceProperty, value);
            }
        }

        /// <summary>
        /// ChartInfo
        /// </summary>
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

        /// <summary>
        /// ChartData
        /// </summary>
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

        /// <summary>
        /// 优化状态
        /// </summary>
        public OptStatus OptStatus
        {
            get
            {
                return (OptStatus)GetValue(OptStatusProperty);
            }
            set
            {
                SetValue(OptStatusProperty, value);
            }
        }

        /// <summary>
        /// DP标记
        /// </summary>
        public DPFlag DPFlag
        {
            get
            {
                return (DPFlag)GetValue(DPFlagProperty);
            }
            set
            {
                SetValue(DPFlagProperty, value);
            }
        }

        /// <summary>
        /// 利润
        /// </summary>
        public double Profit
        {
            get { return (double)GetValue(ProfitProperty); }
            set { SetValue(ProfitProperty, value); }
        }

        /// <summary>
        /// 利润颜色
        /// </summary>
        public Brush ProfitBrush
        {
            get { return (Brush)GetValue(ProfitBrushProperty); }
            set { SetValue(ProfitBrushProperty, value); }
        }
        /// <summary>
        /// 套利编号
        /// </summary>
        public int ArbitrageNo
        {
            get { return (int)GetValue(ArbitrageNoProperty); }
            set { SetValue(ArbitrageNoProperty, value); }
        }
        /// <summary>
        /// 实时估算收入
        /// </summary>
        public double EstimatesRealTimeEarnings
        {
            get { return (double)GetValue(EstimatesRealTimeEarningsProperty); }
            set { SetValue(EstimatesRealTimeEarningsProperty, value); }
        }

        /// <summary>
        /// 开仓估算成本
        /// </summary>
        public double Cost
        {
            get { return (double)GetValue(CostProperty); }
            set { SetValue(CostProperty, value); }
        }

        /// <summary>
        /// 套利组合；显示期间状态、收益和成本跟随它
        /// </summary>
        public Arbitrage Arbitrage
        {
            get { return _arbitrage; }
            // Replacing the Arbitrage replaces the four one-way bindings, so status, profit,
            // estimate and cost then follow the new object.
            set
            {
                _arbitrage = value;
                SetBinding(OptStatusProperty, new Binding("OptStatus") { Source = value, Mode = BindingMode.OneWay });
                // Profit follows RealTimeEarningsPrice, so each change of that value runs the
                // Profit callback and repositions the item.
                SetBinding(ProfitProperty, new Binding("RealTimeEarningsPrice") { Source = value, Mode = BindingMode.OneWay });
                SetBinding(EstimatesRealTimeEarningsProperty, new Binding("EstimatesRealTimeEarnings") { Source = value, Mode = BindingMode.OneWay });
                SetBinding(CostProperty, new Binding("Cost") { Source = value, Mode = BindingMode.OneWay });
            }
        }

        /// <summary>
        /// 方向标记
        /// </summary>
        public char ProfitFlag
        {
            get
            {
                return (char)GetValue(ProfitFlagProperty);
            }
            set
            {
                SetValue(ProfitFlagProperty, value);
            }
        }
    }
}
