namespace ETFArbitragingWindow.DBModel
{
    using System;
    using BLToolkit.Validation;
    using BLToolkit.DataAccess;
    using CRootGUI.Common.Database;


    /// <summary>
    /// 套利机会
    /// </summary>
    public class OPPORTUNE : ModelBase<DBModel.OPPORTUNE>
    {
        /// <summary>
        /// 套利机会出: 申赎以及成分股契约价格的时间,发现套利机会:ETF的成交时间,表主键
        /// </summary>
        [PrimaryKey(0)]
        [Required]
        public System.DateTime OpportuneTime { get; set; }

        /// <summary>
        /// 溢价/折价
        /// </summary>
        public int DPFlag { get; set; }

    }
}
