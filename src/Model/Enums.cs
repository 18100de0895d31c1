namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 溢价/折价套利
    /// </summary>
    public enum DPFlag
    {
        /// <summary>
        /// 溢价：买股票、申购、卖基金
        /// </summary>
        Premium = 0,
        /// <summary>
        /// 折价：买基金、赎回、卖股票
        /// </summary>
        Discount = 1
    }

    /// <summary>
    /// 套利阶段，数值与服务器的 OptStatus 一致，按先后排列
    /// </summary>
    public enum OptStatus
    {
        Buying = 0,
        BuyCompleted = 1,
        PurchasingOrRedeeming = 2,
        CreationComplete = 3,
        AllCompleted = 4,
        Stop = 5
    }

    /// <summary>
    /// 回报来自哪一条腿
    /// </summary>
    public enum Sender
    {
        Basket,
        FundOperater,
        AROperater
    }
}
