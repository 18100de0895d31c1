namespace ETFArbitragingWindow.DBModel
{
    using BLToolkit.Validation;
    using BLToolkit.DataAccess;
    using CRootGUI.Common.Database;

    /// <summary>
    /// 套利策略的价格轴
    /// </summary>
    public class PRICEINFO : ModelBase<DBModel.PRICEINFO>
    {
        /// <summary>
        /// 标的代码ID,表主键
        /// </summary>
        [PrimaryKey(0)]
        [Required]
        public string SymbolID { get; set; }

        /// <summary>
        /// 上一次结构设置的是否为价格
        /// </summary>
        public bool IsBuyPrice { get; set; }

        /// <summary>
        /// 买市价段价轴序号
        /// </summary>
        public string BuyStkPriceStrategy { get; set; }

        /// <summary>
        /// 卖市价段价轴序号
        /// </summary>
        public string SellStkPriceStrategy { get; set; }

        /// <summary>
        /// 申购价轴的序号
        /// </summary>
        public string BuyFundPriceStrategy { get; set; }

        /// <summary>
        /// 赎回段价轴的序号
        /// </summary>
        public string SellFundPriceStrategy { get; set; }


        /// <summary>
        /// 赎回金额
        /// </summary>
        public double BuyFundPrice { get; set; }

        /// <summary>
        /// 申购金额
        /// </summary>
        public double SellFundPrice { get; set; }

    }
}
