namespace ETFArbitragingWindow.DBModel
{
    using System;
    using BLToolkit.Validation;
    using BLToolkit.DataAccess;
    using CRootGUI.Common.Database;

    /// <summary>
    /// 套利成功记录
    /// </summary>
    public class OPERATINGRECORD :  ModelBase<DBModel.OPERATINGRECORD>
    {
        /// <summary>
        /// 记录时间,表主键
        /// </summary>
        [PrimaryKey(0)]
        [Required]
        public System.DateTime OptTime { get; set; }

        /// <summary>
        /// 套利成功报价自增序号
        /// </summary>
        public int ArbitrageNo { get; set; }

        /// <summary>
        /// 组合代码
        /// </summary>
        public string CodeInfo { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        public Operating Operating { get; set; }

        /// <summary>
        /// 用户内部账户的Id
        /// </summary>
        public long InternalAccountID { get; set; }

        /// <summary>
        /// 用户账户ID
        /// </summary>
        public string AccountID { get; set; }

    }
}
