using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 分时图：按 ChartData 画各条线、网格和纵轴刻度，并把坐标轴写入 ChartInfo 供叠加层使用
    /// </summary>
    public class ChartHost : FrameworkElement
    {
        /// <summary>
        /// Width of the scale area on each side; XAxisBar uses it too, so the minutes line up.
        /// </summary>
        internal const double AxisWidth = 55;

        /// <summary>
        /// Space above Top and below Bottom, so the first and last scale labels fit.
        /// </summary>
        private const double VerticalPadding = 10;

        /// <summary>
        /// Horizontal grid lines split the height into this many parts; vertical ones fall every
        /// 60 minutes, under the XAxisBar labels.
        /// </summary>
        private const int HorizontalParts = 4;
        private const int MinutesPerGridLine = 60;

        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ChartData), typeof(ChartHost), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 鼠标所指分钟在时间轴上的序号（可在轴外，为负或超出）
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(int), typeof(ChartHost), new FrameworkPropertyMetadata(0));

        /// <summary>
        /// 鼠标位置，供十字线层绑定
        /// </summary>
        public static readonly DependencyProperty MousePointProperty =
            DependencyProperty.Register("MousePoint", typeof(Point), typeof(ChartHost), new FrameworkPropertyMetadata(new Point(0, 0)));

        public ChartHost()
        {
            this.ChartInfo = new ChartInfo();
        }

        /// <summary>
        /// 本图的坐标轴，叠加层按名称绑定读取
        /// </summary>
        public ChartInfo ChartInfo { get; private set; }

        public ChartData ChartData
        {
            get { return (ChartData)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        public int TimeValue
        {
            get { return (int)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }

        public Point MousePoint
        {
            get { return (Point)GetValue(MousePointProperty); }
            set { SetValue(MousePointProperty, value); }
        }

        /// <summary>
        /// 数据变化后重画
        /// </summary>
        public void OnRender()
        {
            this.InvalidateVisual();
            // 同一格中叠在图上的各层（辅助线、套利点、机会点）按新坐标重排重画
            var panel = VisualTreeHelper.GetParent(this) as Panel;
            if (panel == null)
                return;
            foreach (UIElement layer in panel.Children)
            {
                if (layer != this)
                    InvalidateLayer(layer);
            }
        }

        private static void InvalidateLayer(DependencyObject element)
        {
            var ui = element as UIElement;
            // InvalidateVisual also invalidates the arrange.
            if (ui != null)
                ui.InvalidateVisual();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                InvalidateLayer(VisualTreeHelper.GetChild(element, i));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.UpdateAxis(finalSize);
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Runs before the MouseMove handlers, so they read the minute under the mouse. The
            // minute is set before the point, because a HelpLayer redraws on the point's change.
            Point point = e.GetPosition(this);
            ChartInfo info = this.ChartInfo;
            if (info.XAxisInfo.PerWidth > 0)
            {
                this.TimeValue = (int)Math.Round((point.X - info.XAxisInfo.Left) / info.XAxisInfo.PerWidth);
            }
            this.MousePoint = point;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// 按控件大小和 ChartData 的范围填写坐标轴：Middle ± MaxOffset 占满 Top 到 Bottom
        /// </summary>
        private void UpdateAxis(Size size)
        {
            ChartInfo info = this.ChartInfo;
            info.Rect = new Rect(size);
            info.XAxisInfo.Left = AxisWidth;
            info.XAxisInfo.Width = Math.Max(0, size.Width - AxisWidth * 2);
            info.XAxisInfo.PerWidth = info.XAxisInfo.Width / (info.XAxisInfo.TimeValue.Count - 1);
            info.YAxisInfo.Top = VerticalPadding;
            info.YAxisInfo.Bottom = Math.Max(VerticalPadding, size.Height - VerticalPadding);

            ChartData data = this.ChartData;
            if (data != null && data.MaxOffset > 0)
            {
                info.YAxisInfo.PerValueOfHeight = (info.YAxisInfo.MidHeight - info.YAxisInfo.Top) / data.MaxOffset;
            }
            else
            {
                info.YAxisInfo.PerValueOfHeight = 0;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent background makes the whole area receive mouse moves.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(this.RenderSize));

            // The axis is already updated: WPF renders only after ArrangeOverride.
            ChartInfo info = this.ChartInfo;
            // Picks up a theme change before drawing.
            info.GetBrush();
            this.DrawGrid(drawingContext, info);

            ChartData data = this.ChartData;
            if (data != null && data.MaxOffset > 0)
            {
                this.DrawScale(drawingContext, info, data);
                foreach (LineData line in data.Datas)
                {
                    this.DrawLine(drawingContext, info, data, line);
                }
            }

            base.OnRender(drawingContext);
        }

        private void DrawGrid(DrawingContext drawingContext, ChartInfo info)
        {
            double left = info.XAxisInfo.Left;
            double right = info.XAxisInfo.Right;
            double partHeight = (info.YAxisInfo.Bottom - info.YAxisInfo.Top) / HorizontalParts;
            for (int i = 0; i <= HorizontalParts; i++)
            {
                double y = info.YAxisInfo.Top + i * partHeight;
                drawingContext.DrawLine(info.CommonPen, new Point(left, y), new Point(right, y));
            }

            for (int i = 0; i < info.XAxisInfo.TimeValue.Count; i += MinutesPerGridLine)
            {
                double x = left + i * info.XAxisInfo.PerWidth;
                drawingContext.DrawLine(info.CommonPen, new Point(x, info.YAxisInfo.Top), new Point(x, info.YAxisInfo.Bottom));
            }
        }

        /// <summary>
        /// 左侧为价格，右侧为相对中间值的涨跌幅（中间值为 0 时不画）
        /// </summary>
        private void DrawScale(DrawingContext drawingContext, ChartInfo info, ChartData data)
        {
            string format = string.Format("F{0}", data.Decimal);
            double partHeight = (info.YAxisInfo.Bottom - info.YAxisInfo.Top) / HorizontalParts;
            for (int i = 0; i <= HorizontalParts; i++)
            {
                double y = info.YAxisInfo.Top + i * partHeight;
                double value = data.Middle + (info.YAxisInfo.MidHeight - y) * info.YAxisInfo.PerHeightOfValue;

                FormattedText text = this.CreateText(value.ToString(format), info.CommonPen.Brush);
                drawingContext.DrawText(text, new Point(info.XAxisInfo.Left - text.Width - 2, y - text.Height / 2));

                if (data.Middle != 0)
                {
                    text = this.CreateText(((value - data.Middle) / data.Middle).ToString("P2"), info.CommonPen.Brush);
                    drawingContext.DrawText(text, new Point(info.XAxisInfo.Right + 2, y - text.Height / 2));
                }
            }
        }

        /// <summary>
        /// 第 i 个值画在第 i 分钟；非数值处断开
        /// </summary>
        private void DrawLine(DrawingContext drawingContext, ChartInfo info, ChartData data, LineData line)
        {
            if (line.Brush == null || line.Datas.Count == 0)
            {
                return;
            }

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                bool started = false;
                for (int i = 0; i < line.Datas.Count; i++)
                {
                    double value = line.Datas[i];
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        started = false;
                        continue;
                    }

                    Point point = new Point(info.XAxisInfo.Left + i * info.XAxisInfo.PerWidth,
                        info.YAxisInfo.MidHeight + (data.Middle - value) * info.YAxisInfo.PerValueOfHeight);
                    if (started)
                    {
                        context.LineTo(point, true, false);
                    }
                    else
                    {
                        context.BeginFigure(point, false, false);
                        started = true;
                    }
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, new Pen(line.Brush, 1), geometry);
        }

        private FormattedText CreateText(string text, Brush brush)
        {
            Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, SystemFonts.MessageFontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
