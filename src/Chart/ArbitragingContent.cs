/*
 * A canvas that hosts ArbitragingItem children over a chart area. Replacing ChartInfo or ChartData
 * invalidates measure. MeasureOverride then sizes every ArbitragingItem child to ChartInfo.Rect
 * and measures it. The first time an item is measured, ApplyStackOffset shifts it vertically by
 * its position among the items, and placement is left to the ordinary Canvas layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ETFArbitragingWindow.Chart
{
    public class ArbitragingContent : Canvas
    {
        /// <summary>
        /// A new chart geometry re-runs MeasureOverride, so the children pick up the new Rect size.
        /// </summary>
        public static readonly DependencyProperty ChartInfoProperty = DependencyProperty.Register("ChartInfo", typeof(ChartInfo), typeof(ArbitragingContent),
            new FrameworkPropertyMetadata(null,
                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                      new PropertyChangedCallback((x, y) => { ArbitragingContent content = x as ArbitragingContent; content.InvalidateMeasure(); })));

        public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register("ChartData", typeof(ChartData), typeof(ArbitragingContent),
            new FrameworkPropertyMetadata(null,
                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                      new PropertyChangedCallback((x, y) => { ArbitragingContent content = x as ArbitragingContent; content.InvalidateMeasure(); })));

        static ArbitragingContent()
        {
            // Points default style lookup at this type, so a style keyed by ArbitragingContent is
            // applied to it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ArbitragingContent),
                                new FrameworkPropertyMetadata(typeof(ArbitragingContent)));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Nothing is sized until both ChartInfo and ChartData are set. Children added earlier
            // keep their own size and offset until a later measure meets these conditions.
            if (this.InternalChildren != null && this.InternalChildren.Count > 0 && ChartInfo != null && ChartData != null)
            {
                for (int i = 0; i < this.InternalChildren.Count; i++)
                {
                    ArbitragingItem child = this.InternalChildren[i] as ArbitragingItem;
                    if (child != null)
                    {
                        child.Width = ChartInfo.Rect.Width;
                        child.Height = ChartInfo.Rect.Height;
                        child.Measure(availableSize);
                        // isFirst makes the offset a one-time step per item. Once the flag is
                        // cleared, later measures do not stack the offset again.
                        if (child.isFirst)
                        {
                            child.isFirst = false;
                            ApplyStackOffset(child);
                        }
                    }
                }
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Counts only the ArbitragingItem children that come before arbItem in the child
        /// collection, then lowers its topDiff by 10 per counted item. For example, the third item
        /// gets index 2 and topDiff decreases by 20. Children of other types are skipped and not
        /// counted.
        /// </summary>
        private void ApplyStackOffset(ArbitragingItem arbItem)
        {
            int index = 0;
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                ArbitragingItem child = this.InternalChildren[i] as ArbitragingItem;
                if (child != null)
                {
                    if(child == arbItem)
                    {
                        break;
                    }
                    index++;
                }
            }
            arbItem.topDiff -= index * 10;
        }

        /// <summary>
        /// Arrangement follows the plain Canvas rules, so children are placed by their attached
        /// Left and Top values.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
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
    }
}
