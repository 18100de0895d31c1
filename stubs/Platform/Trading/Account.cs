// Stand-in for the platform's account centre (Cubic.Account, Cubic.Account.Position) and its
// business centre (Cubic.Business: BusinessCenter, TradeCenter): logged-in accounts with their
// shareholder ids, positions and fee rows, as loaded by PlatformData or put in by a test.
using System;
using System.Collections.Generic;
using System.Linq;
using Cubic.Account.Position;

namespace Cubic.Account
{
    public class AccountCenter
    {
        private static readonly AccountCenter TheInstance = new AccountCenter();

        private AccountCenter()
        {
            AccountInfos = new List<AccountInfo>();
        }

        public static AccountCenter Instance
        {
            get { return TheInstance; }
        }

        public List<AccountInfo> AccountInfos { get; private set; }

        public AccountInfo GetAccount(long internalAcctId)
        {
            lock (AccountInfos)
            {
                return AccountInfos.FirstOrDefault(x => x.InternalAcctId == internalAcctId);
            }
        }
    }

    public class AccountInfo : AcctIdInfo
    {
        public string Name { get; set; }
        public bool IsLoginCheck { get; set; }
    }

    /// <summary>TradeCenter.GetAcctID 的结果（即登录的 AccountInfo）</summary>
    public class AcctIdInfo
    {
        public AcctIdInfo()
        {
            Account = new AccountData();
        }

        public long InternalAcctId { get; set; }
        public string AcctID { get; set; }
        public AccountData Account { get; set; }
    }

    public class AccountData
    {
        public AccountData()
        {
            Position = new SAcctPosition();
            MainRegIDs = new Dictionary<char, string>();
            Fees = new List<FeeData>();
        }

        /// <summary>持仓（SAcctPosition）</summary>
        public object Position { get; set; }

        /// <summary>各交易所的主股东代码</summary>
        public Dictionary<char, string> MainRegIDs { get; set; }

        public List<FeeData> Fees { get; set; }

        public string GetMainRegIDByExchID(char exchId)
        {
            string regId;
            return MainRegIDs.TryGetValue(exchId, out regId) ? regId : null;
        }
    }

    /// <summary>客户交易费率（一行）</summary>
    public class FeeData
    {
        public char BsType { get; set; }
        public double CommisionRate { get; set; }
        public char ExchID { get; set; }
        public char FeeType { get; set; }
        public string StkType { get; set; }
        public string TradeType { get; set; }
        public char ValueType { get; set; }
    }
}

namespace Cubic.Account.Position
{
    public class PositionChangeArgs : EventArgs
    {
    }

    public class SAcctPosition
    {
        private readonly List<SPositionRecord> _records = new List<SPositionRecord>();

        /// <summary>该证券的持仓；没有时建一条全 0 的，以后成交记在其上</summary>
        public SPositionRecord GetRecord(string tradeCode, char exchId)
        {
            lock (_records)
            {
                SPositionRecord record = _records.FirstOrDefault(x => x.StkID == tradeCode && x.ExchID == exchId);
                if (record == null)
                {
                    record = new SPositionRecord { StkID = tradeCode, ExchID = exchId };
                    _records.Add(record);
                }
                return record;
            }
        }
    }

    /// <summary>一只证券的持仓；每次变化都引发 PositionChanged</summary>
    public class SPositionRecord
    {
        private long _usableQty;
        private long _tdOpenQty;
        private long _etfKnockQty;

        public event EventHandler<PositionChangeArgs> PositionChanged;

        public string StkID { get; set; }
        public char ExchID { get; set; }

        /// <summary>可用（可卖、可申购）数量</summary>
        public long UsableQty
        {
            get { return _usableQty; }
            set { _usableQty = value; RaisePositionChanged(); }
        }

        /// <summary>今日买入数量</summary>
        public long TdOpenQty
        {
            get { return _tdOpenQty; }
            set { _tdOpenQty = value; RaisePositionChanged(); }
        }

        /// <summary>今日申赎已用数量</summary>
        public long ETFKnockQty
        {
            get { return _etfKnockQty; }
            set { _etfKnockQty = value; RaisePositionChanged(); }
        }

        /// <summary>交易服务改动持仓（事件稍后由它引发）</summary>
        internal void Move(long usable, long tdOpen, long etfKnock)
        {
            _usableQty += usable;
            _tdOpenQty += tdOpen;
            _etfKnockQty += etfKnock;
        }

        internal void RaisePositionChanged()
        {
            EventHandler<PositionChangeArgs> handler = PositionChanged;
            if (handler != null)
            {
                handler(this, new PositionChangeArgs());
            }
        }
    }
}

namespace Cubic.Business
{
    using Cubic.Account;

    public static class BusinessCenter
    {
        private static readonly TradeCenter TheTradeCenter = new TradeCenter();

        public static TradeCenter TradeCenter
        {
            get { return TheTradeCenter; }
        }

        public static Cubic.GlobalInfo.RequestCenter RequestCenter
        {
            get { return Cubic.GlobalInfo.RequestCenter.ReqCenter; }
        }

        public static Cubic.Quotation.QuotationCenter QuotationCenter
        {
            get { return Cubic.Quotation.QuotationCenter.QuotCenter; }
        }
    }

    public class TradeCenter
    {
        /// <summary>内部账号对应的资金账号；未知时为 null</summary>
        public AcctIdInfo GetAcctID(long internalAcctId)
        {
            return AccountCenter.Instance.GetAccount(internalAcctId);
        }
    }
}
