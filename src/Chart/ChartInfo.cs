using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 图表区域及横、纵坐标信息。ChartHost 在布局时填写，叠加在图表上的各层读取
    /// </summary>
    public class ChartInfo
    {
        /// <summary>
        /// Theme resource key of the axis and grid brush; Gray when the theme has none.
        /// </summary>
        private const string AxisBrushKey = "ChartAxisBrush";

        public ChartInfo()
        {
            this.XAxisInfo = new XAxisInfo();
            this.YAxisInfo = new YAxisInfo();
            this.CommonPen = new Pen(Brushes.Gray, 1);
            this.GetBrush();
        }

        /// <summary>
        /// 坐标轴、网格线及刻度文字的画笔
        /// </summary>
        public Pen CommonPen { get; private set; }

        /// <summary>
        /// 整个图表区域
        /// </summary>
        public Rect Rect { get; set; }

        public XAxisInfo XAxisInfo { get; private set; }

        public YAxisInfo YAxisInfo { get; private set; }

        /// <summary>
        /// 从当前主题重新取画刷
        /// </summary>
        public void GetBrush()
        {
            Brush brush = null;
            if (Application.Current != null)
            {
                brush = Application.Current.TryFindResource(AxisBrushKey) as Brush;
            }
            this.CommonPen.Brush = brush ?? Brushes.Gray;
        }
    }

    /// <summary>
    /// 时间轴：上午 09:30-11:30（121 分钟）和下午 13:01-15:00（120 分钟），共 241 个点、240 个间隔。
    /// 第 i 分钟的横坐标为 Left + i * PerWidth。
    /// </summary>
    public class XAxisInfo
    {
        public XAxisInfo()
        {
            // Today's minutes, so trade and opportunity times can be looked up with IndexOf.
            this.TimeValue = new List<DateTime>();
            DateTime today = DateTime.Today;
            for (DateTime time = today.AddHours(9.5); time <= today.AddHours(11.5); time = time.AddMinutes(1))
            {
                this.TimeValue.Add(time);
            }
            for (DateTime time = today.AddHours(13).AddMinutes(1); time <= today.AddHours(15); time = time.AddMinutes(1))
            {
                this.TimeValue.Add(time);
            }
        }

        /// <summary>
        /// 第一分钟的横坐标
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// 时间轴宽度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 每分钟的宽度
        /// </summary>
        public double PerWidth { get; set; }

        /// <summary>
        /// 最后一分钟的横坐标
        /// </summary>
        public double Right
        {
            get { return this.Left + this.Width; }
        }

        public List<DateTime> TimeValue { get; private set; }
    }

    /// <summary>
    /// 纵轴：价格 Middle 位于 MidHeight，价格 v 的纵坐标为 MidHeight + (Middle - v) * PerValueOfHeight
    /// </summary>
    public class YAxisInfo
    {
        /// <summary>
        /// 左、右刻度区的宽度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 最高价的纵坐标
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// 最低价的纵坐标
        /// </summary>
        public double Bottom { get; set; }

        /// <summary>
        /// 中间价的纵坐标
        /// </summary>
        public double MidHeight
        {
            get { return (this.Top + this.Bottom) / 2; }
        }

        /// <summary>
        /// 每单位价格的高度（像素）
        /// </summary>
        public double PerValueOfHeight { get; set; }

        /// <summary>
        /// 每像素高度的价格；纵轴尚无范围时为 0
        /// </summary>
        public double PerHeightOfValue
        {
            get { return this.PerValueOfHeight > 0 ? 1 / this.PerValueOfHeight : 0; }
        }
    }
}
