/*
 * Holds only auto-properties with no logic; OptStatus and DPFlag record the stage reached and
 * whether it was premium or discount arbitrage.
 */
using System;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 恢复失败的套利，供 FailedArbitrageAlert 列出
    /// </summary>
    public class FailedArbitrageInfo
    {
        public string AcctID { get; set; }
        public int ArbitrageNo { get; set; }
        public DateTime OrderTime { get; set; }
        public string FundCode { get; set; }
        public string ArbitrageType { get; set; }
        public OptStatus OptStatus { get; set; }
        public DPFlag DPFlag { get; set; }
    }
}
