using System.Collections.ObjectModel;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 只存放溢折价绘制点，趋势图不进行存储
    /// </summary>
    public class ArbitragingPoints : ObservableCollection<ArbitragingItem>
    {
    }
}
