// Stand-in for the platform's trading tools (Cubic.Trade, Cubic.Trade.Tools,
// Cubic.Trade.BaseBusiness.Basket): order records, strategy prices, the order input passed to
// the confirm dialog, the batch order proxy and the record query tool. Records come from the
// in-process trade server (TradeServer.cs), which updates them in place and reports each change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Cubic.Account;
using Cubic.Quotation;
using Cubic.Trade.Tools;

namespace Cubic.Trade
{
    public enum OrderPriceType
    {
        LimitPrice
    }

    /// <summary>
    /// 委托记录。StatusCode: "NS" 已报(挂单), "FL" 已成, "DS" 已撤, "NF" 废单, "EA" 申赎完成。
    /// OrderMode 0 普通委托, 13 申购赎回。TotalReckoningAmt 带符号（买入/申购为负）。
    /// </summary>
    public class OrderRecordBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long OrigSerialNo { get; set; }
        public long BatchSerialNo { get; set; }
        public long InternalAcctId { get; set; }
        public char ExchID { get; set; }
        public string StkId { get; set; }
        public char BSType { get; set; }
        public int OrderMode { get; set; }
        public double OrderPrice { get; set; }
        public long OrderQty { get; set; }
        public long KnockQty { get; set; }
        public double TotalReckoningAmt { get; set; }
        public string StatusCode { get; set; }
        public DateTime OrderTime { get; set; }

        internal void RaiseChanged()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }

    public static class OrderPrice
    {
        /// <summary>
        /// 按价格策略取价，返回 (价格, 金额)。"AT"：逐档吃对手盘直到数量满足，价格为最后用到的档位
        /// (+offset)，盘口不够的部分按该价计（无盘口时用最新价）；"S1".."S5"/"B1".."B5"：该档价格
        /// （该档为空时用最新价）；"LP" 或其他：最新价；金额 = 价格 × 数量。
        /// </summary>
        public static Tuple<double?, double?> GetStrategyPrice(SymbolBase symbol, string strategy, char bsType, long qty, double offset = 0)
        {
            if (symbol == null)
            {
                return new Tuple<double?, double?>(null, null);
            }
            bool buy = bsType == 'B';
            double price;
            if (strategy == "AT")
            {
                double amount = 0;
                long rest = qty;
                price = 0;
                for (int level = 1; level <= 5; level++)
                {
                    double levelPrice = symbol.LevelPrice(!buy, level);
                    long levelQty = symbol.LevelQty(!buy, level);
                    if (levelPrice <= 0 || levelQty <= 0)
                    {
                        continue;
                    }
                    price = levelPrice;
                    long used = Math.Min(rest, levelQty);
                    amount += used * levelPrice;
                    rest -= used;
                    if (rest <= 0)
                    {
                        break;
                    }
                }
                if (price == 0)
                {
                    price = symbol.GetLastPrice();
                }
                amount += rest * price;
                return new Tuple<double?, double?>(price + offset, amount);
            }
            price = 0;
            if (strategy != null && strategy.Length == 2 && (strategy[0] == 'S' || strategy[0] == 'B') && strategy[1] >= '1' && strategy[1] <= '5')
            {
                price = symbol.LevelPrice(strategy[0] == 'B', strategy[1] - '0');
            }
            if (price <= 0)
            {
                price = symbol.GetLastPrice();
            }
            price += offset;
            return new Tuple<double?, double?>(price, price * qty);
        }
    }

    public class OrderItem
    {
        public long InternalAcctId { get; set; }
        public char ExchID { get; set; }
        public string StkID { get; set; }
        public string RegID { get; set; }
        public char BSType { get; set; }
        public long OrderQty { get; set; }
        public double OrderPrice { get; set; }
        public char MktOrderFlag { get; set; }
        public string OrderTypeFlag { get; set; }
        public string OrderTypeDetailFlag { get; set; }
    }

    /// <summary>确认窗口用的委托输入</summary>
    public class OrderInput
    {
        public OrderInput()
        {
            OrderList = new List<OrderItem>();
        }

        public List<OrderItem> OrderList { get; set; }
    }

    /// <summary>确认窗口列表的一行</summary>
    public class StockOrderInfo
    {
        public AcctIdInfo AcctID { get; set; }
        public SymbolBase Symbol { get; set; }
        public char BSType { get; set; }
        public long OrdQty { get; set; }
        public double OrderPrice { get; set; }
        public char MktOrderFlag { get; set; }
    }

    /// <summary>
    /// 一个批次（ETFArbTRDOrderREQ 的应答批次号）的各明细行，按请求顺序；
    /// 之后的委托记录变化会记到对应行并引发 RecordChgEvent。
    /// </summary>
    public class BatchOrderProxy : IDisposable, IRecordListener
    {
        private readonly long _internalAcctId;
        private readonly long _batchSerialNo;

        public BatchOrderProxy(long internalAcctId, long batchSerialNo)
        {
            _internalAcctId = internalAcctId;
            _batchSerialNo = batchSerialNo;
            Items = new List<BatchOrderProxyItemInfo>();
            List<OrderRecordBase> records;
            foreach (var line in TradeServer.Instance.AttachBatch(this, internalAcctId, batchSerialNo, out records))
            {
                Items.Add(new BatchOrderProxyItemInfo(internalAcctId, batchSerialNo, line.ExchID, line.StkID, line.BSType, line.OrderQty));
            }
            foreach (OrderRecordBase record in records)
            {
                BatchOrderProxyItemInfo item = GetItem(record.ExchID, record.StkId);
                if (item != null)
                {
                    item.Records.Add(record);
                }
            }
        }

        public event EventHandler<RecordChgEventArgs> RecordChgEvent;

        public List<BatchOrderProxyItemInfo> Items { get; private set; }

        public BatchOrderProxyItemInfo GetItem(char exchId, string stkId)
        {
            return Items.FirstOrDefault(x => x.ExchID == exchId && x.StkID == stkId);
        }

        public void Dispose()
        {
            TradeServer.Instance.Detach(this);
        }

        void IRecordListener.OnRecord(OrderRecordBase record)
        {
            if (record.InternalAcctId != _internalAcctId || record.BatchSerialNo != _batchSerialNo)
            {
                return;
            }
            BatchOrderProxyItemInfo item = GetItem(record.ExchID, record.StkId);
            if (item == null)
            {
                return;
            }
            lock (item.Records)
            {
                if (!item.Records.Contains(record))
                {
                    item.Records.Add(record);
                }
            }
            item.RaiseRecordsChanged();
            EventHandler<RecordChgEventArgs> handler = RecordChgEvent;
            if (handler != null)
            {
                handler(this, new RecordChgEventArgs(record));
            }
        }
    }

    /// <summary>批次中的一行：目标数量与它的各笔委托</summary>
    public class BatchOrderProxyItemInfo : INotifyPropertyChanged
    {
        private readonly long _internalAcctId;
        private readonly long _batchSerialNo;

        internal BatchOrderProxyItemInfo(long internalAcctId, long batchSerialNo, char exchId, string stkId, char bsType, long orderQty)
        {
            _internalAcctId = internalAcctId;
            _batchSerialNo = batchSerialNo;
            ExchID = exchId;
            StkID = stkId;
            BSType = bsType;
            OrderQty = orderQty;
            Records = new List<OrderRecordBase>();
        }

        public char ExchID { get; private set; }
        public string StkID { get; private set; }
        public char BSType { get; private set; }
        /// <summary>目标数量</summary>
        public long OrderQty { get; private set; }
        public List<OrderRecordBase> Records { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public long TotalKnockQty
        {
            get { lock (Records) { return Records.Sum(x => x.KnockQty); } }
        }

        public long DiffQty
        {
            get { return OrderQty - TotalKnockQty; }
        }

        public bool IsComplete
        {
            get { return TotalKnockQty >= OrderQty; }
        }

        /// <summary>记录有变：成交和差额随之变化（界面的表格绑定它们）</summary>
        internal void RaiseRecordsChanged()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("TotalKnockQty"));
                handler(this, new PropertyChangedEventArgs("DiffQty"));
            }
        }

        /// <summary>未完成且没有挂单</summary>
        public bool CanFillOrder()
        {
            return !IsComplete && !CanWithdrawOrder();
        }

        /// <summary>有挂单</summary>
        public bool CanWithdrawOrder()
        {
            lock (Records)
            {
                return Records.Any(x => x.StatusCode == "NS");
            }
        }

        /// <summary>对剩余数量 DiffQty 在同一批次下一笔新限价委托</summary>
        public void FillOrder(OrderPriceType priceType, double price, char flag)
        {
            long qty = DiffQty;
            if (qty <= 0)
            {
                return;
            }
            TradeServer.Instance.PlaceOrder(_internalAcctId, _batchSerialNo, ExchID, StkID, BSType, qty, price);
        }

        /// <summary>撤掉挂单（→ "DS"）</summary>
        public void WithdrawOrder()
        {
            List<OrderRecordBase> working;
            lock (Records)
            {
                working = Records.Where(x => x.StatusCode == "NS").ToList();
            }
            TradeServer.Instance.Withdraw(working);
        }
    }
}

namespace Cubic.Trade.Tools
{
    public class RecordChgEventArgs : EventArgs
    {
        public RecordChgEventArgs(OrderRecordBase record)
        {
            Record = record;
        }

        public OrderRecordBase Record { get; private set; }
    }

    /// <summary>
    /// 按条件查询一个账户的委托记录：Request 填入已有的记录，之后保持 RecordList 最新，
    /// 每条新增或变化的记录（已在 RecordList 中后）引发 RecordChgEvent。
    /// </summary>
    public class RecordQueryTool : IRecordListener
    {
        private readonly Func<OrderRecordBase, bool> _condition;
        private long _internalAcctId;

        public RecordQueryTool(Func<OrderRecordBase, bool> condition)
        {
            _condition = condition;
            RecordList = new ObservableCollection<OrderRecordBase>();
        }

        public event EventHandler<RecordChgEventArgs> RecordChgEvent;

        public ObservableCollection<OrderRecordBase> RecordList { get; private set; }

        public void Request(long internalAcctId)
        {
            _internalAcctId = internalAcctId;
            RecordList.Clear();
            foreach (OrderRecordBase record in TradeServer.Instance.Attach(this, internalAcctId))
            {
                if (_condition(record))
                {
                    RecordList.Add(record);
                }
            }
        }

        void IRecordListener.OnRecord(OrderRecordBase record)
        {
            if (record.InternalAcctId != _internalAcctId || !_condition(record))
            {
                return;
            }
            if (!RecordList.Contains(record))
            {
                RecordList.Add(record);
            }
            EventHandler<RecordChgEventArgs> handler = RecordChgEvent;
            if (handler != null)
            {
                handler(this, new RecordChgEventArgs(record));
            }
        }
    }
}

namespace Cubic.Trade.BaseBusiness.Basket
{
    /// <summary>篮子自动设置（平台对象，插件只创建它）</summary>
    public class BasketAutoSet
    {
    }
}
