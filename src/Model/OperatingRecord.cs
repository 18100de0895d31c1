using System;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 操作列表的一行（本地库 OPERATINGRECORD 的内存形式）
    /// </summary>
    public class OperatingRecord
    {
        public int ArbitrageNo { get; set; }
        public string CodeInfo { get; set; }
        public Operating Operating { get; set; }
        public DateTime OptTime { get; set; }
        public long InternalAccountID { get; set; }
        public string AccountID { get; set; }
    }
}
