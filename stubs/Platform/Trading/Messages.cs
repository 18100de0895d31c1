// Stand-in for the trade server's message definitions (ETFArbMessages): the ETF arbitrage order
// request and its answer, the arbitrage-case query, and the customer fee query. Plain data
// classes; the in-process trade server reads and fills them.
using System.Collections.Generic;
using Cubic.Account;

namespace ETFArbMessages
{
    /// <summary>套利下单：OptStatus 2 为申购('A')/赎回('R')，其余为每个明细一笔限价委托</summary>
    public class ETFArbTRDOrderREQ
    {
        /// <summary>0 = 新套利，由服务编号</summary>
        public int ArbitrageNo { get; set; }
        public int OptStatus { get; set; }
        public long InternalAcctId { get; set; }
        public char ExchID { get; set; }
        /// <summary>ETF 的 TradeCode</summary>
        public string FundCode { get; set; }
        /// <summary>基金交易合约的 TradeCode</summary>
        public string StkID { get; set; }
        public long OrderQty { get; set; }
        public char OrderFlag { get; set; }
        public char Channel { get; set; }
        public char Source { get; set; }
        public ETFOrderDetails ETFOrderDetailsGroup { get; set; }

        public class ETFOrderDetails
        {
            public ETFOrderDetails()
            {
                Items = new List<ETFOrderDetailsItem>();
            }

            public List<ETFOrderDetailsItem> Items { get; set; }

            public class ETFOrderDetailsItem
            {
                public char BSType { get; set; }
                public char ExchID { get; set; }
                public string StkID { get; set; }
                public string RegID { get; set; }
                public long OrderQty { get; set; }
                public double OrderPrice { get; set; }
            }
        }
    }

    public class ETFArbTRDTradeOrderANS
    {
        public long BatchSerialNo { get; set; }
        public int ArbitrageNo { get; set; }
    }

    public class QRYETFArbInfoREQ
    {
        public long InternalAcctId { get; set; }
    }

    /// <summary>该账户当日的套利及其各批次号</summary>
    public class QRYETFArbInfoANS
    {
        public ETFArbitragingInfos ETFArbitragingInfosGroup { get; set; }
        public ETFArbBatchSerialNoGroup ETFArbBatchSerialNoGroupGroup { get; set; }

        public class ETFArbitragingInfos : List<ETFArbitragingInfos.ETFArbitragingInfosItem>
        {
            public class ETFArbitragingInfosItem
            {
                public string AcctID { get; set; }
                public long InternalAcctId { get; set; }
                public int ArbitrageNo { get; set; }
                /// <summary>0 溢价 1 折价</summary>
                public int ArbitrageType { get; set; }
                public char ExchID { get; set; }
                public string FundCode { get; set; }
                public int OptStatus { get; set; }
                public long OrderQty { get; set; }
                /// <summary>yyyy-MM-dd HH:mm:ss</summary>
                public string OrderTime { get; set; }
            }
        }

        public class ETFArbBatchSerialNoGroup : List<ETFArbBatchSerialNoGroup.ETFArbBatchSerialNoGroupItem>
        {
            public class ETFArbBatchSerialNoGroupItem
            {
                public int ArbitrageNo { get; set; }
                public int OptStatus { get; set; }
                public long BatchSerialNo { get; set; }
            }
        }
    }

    public class QRYCustTradingFeeREQ
    {
        public long InternalAcctId { get; set; }
    }

    public class QRYCustTradingFeeANS
    {
        public QRYCustTradingFeeANS()
        {
            CustTradingFeeGroup = new List<FeeData>();
        }

        /// <summary>账户的费率行</summary>
        public List<FeeData> CustTradingFeeGroup { get; set; }
    }
}
