using System.Windows.Controls.Primitives;

namespace ETFArbitragingWindow.Extended
{
    /// <summary>
    /// 套利点的执行按钮，可拖动；外观由套利点模板给出
    /// </summary>
    public class ExecutionButton : Thumb
    {
    }
}
