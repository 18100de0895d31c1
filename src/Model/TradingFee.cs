namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// Plain fee row. Nothing here validates or converts the values.
    /// </summary>
    public class TradingFee
    {
        public char BsType { get; set; }    // P0033  证券买卖方向
        public double CommisionRate { get; set; }   // P0558 佣金率
        public char ExchID { get; set; }    // P0003 交易所ID
        public char FeeType { get; set; }   // P1307 费用类别
        public string StkType { get; set; } // P1019 证券类别
        public string TradeType { get; set; }   // P1012  交易类别
        public char ValueType { get; set; } // P2556 金额算法 R为百分比
    }
}
