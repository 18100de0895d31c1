using System.Collections.Generic;
using System.Windows.Media;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 一条线：第 i 个值画在时间轴第 i 分钟
    /// </summary>
    public class LineData
    {
        public LineData()
        {
            this.Datas = new List<double>();
        }

        public Brush Brush { get; set; }

        public List<double> Datas { get; private set; }
    }
}
