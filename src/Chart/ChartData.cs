using System;
using System.Collections.Generic;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 一个图表的全部线及纵轴范围：纵轴覆盖 Middle - MaxOffset 到 Middle + MaxOffset
    /// </summary>
    public class ChartData
    {
        public ChartData()
        {
            this.Datas = new List<LineData>();
        }

        public List<LineData> Datas { get; private set; }

        /// <summary>
        /// 刻度小数位数
        /// </summary>
        public int Decimal { get; set; }

        /// <summary>
        /// 纵轴中间值
        /// </summary>
        public double Middle { get; private set; }

        /// <summary>
        /// 纵轴中间值到上、下边的距离；InitBaseData 之前为 0
        /// </summary>
        public double MaxOffset { get; private set; }

        /// <summary>
        /// 以 baseValue 为中间值（为 0 时取各线数据范围的中点），范围取离中间值最远的数据
        /// </summary>
        public void InitBaseData(double baseValue, int decimals)
        {
            this.Decimal = decimals;
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (LineData line in this.Datas)
            {
                foreach (double value in line.Datas)
                {
                    if (double.IsNaN(value) || double.IsInfinity(value))
                    {
                        continue;
                    }
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }

            bool hasData = min <= max;
            if (baseValue != 0)
            {
                this.Middle = baseValue;
            }
            else
            {
                this.Middle = hasData ? (min + max) / 2 : 0;
            }

            double offset = hasData ? Math.Max(max - this.Middle, this.Middle - min) : 0;
            // A flat line or no data still gets a range: one unit of the last shown decimal.
            this.MaxOffset = offset > 0 ? offset : Math.Pow(10, -decimals);
        }
    }
}
