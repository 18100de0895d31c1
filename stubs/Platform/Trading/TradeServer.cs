// Stand-in for the trade server behind the platform, run in the same process and reached through
// RequestCenter.Request and the trading tools. It works on the loaded data only: limit orders
// fill at once against the five levels or stay working until a Publish crosses them, withdraws
// cancel, creation/redemption checks and moves the positions, and the arbitrage cases of the day
// are kept with their batches. State changes happen under one lock; the record events and
// PositionChanged are raised afterwards, on the calling thread. A creation/redemption result comes
// after the answer: it is posted to the caller's SynchronizationContext (else the thread pool) and
// its events are raised there.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cubic.Account;
using Cubic.Account.Position;
using Cubic.Quotation;
using ETFArbMessages;
using Detail = ETFArbMessages.ETFArbTRDOrderREQ.ETFOrderDetails.ETFOrderDetailsItem;
using CaseInfo = ETFArbMessages.QRYETFArbInfoANS.ETFArbitragingInfos.ETFArbitragingInfosItem;
using CaseBatch = ETFArbMessages.QRYETFArbInfoANS.ETFArbBatchSerialNoGroup.ETFArbBatchSerialNoGroupItem;

namespace Cubic.Trade
{
    /// <summary>接收委托记录变化的工具（RecordQueryTool、BatchOrderProxy）</summary>
    internal interface IRecordListener
    {
        void OnRecord(OrderRecordBase record);
    }

    internal sealed class TradeServer
    {
        internal static readonly TradeServer Instance = new TradeServer();

        private readonly object _sync = new object();
        private readonly List<OrderRecordBase> _records = new List<OrderRecordBase>();
        private readonly Dictionary<long, Batch> _batches = new Dictionary<long, Batch>();
        private readonly List<ArbCase> _cases = new List<ArbCase>();
        private readonly List<IRecordListener> _listeners = new List<IRecordListener>();
        private readonly List<OrderRecordBase> _changedRecords = new List<OrderRecordBase>();
        private readonly List<SPositionRecord> _changedPositions = new List<SPositionRecord>();
        private long _lastSerialNo;
        private long _lastBatchNo;

        private sealed class Batch
        {
            public long InternalAcctId;
            public List<Detail> Lines;
        }

        /// <summary>一个套利：查询应答的信息行和批次行就是它的状态</summary>
        private sealed class ArbCase
        {
            public CaseInfo Info;
            public DateTime OrderTime;
            public readonly List<CaseBatch> Batches = new List<CaseBatch>();
        }

        #region 入口

        internal object Request(object request, int timeoutMs)
        {
            return Run(() => Handle(request), timeoutMs);
        }

        /// <summary>行情变化：撮合该合约的挂单</summary>
        internal void Match(SymbolBase symbol)
        {
            Run(() =>
            {
                foreach (OrderRecordBase record in _records.Where(x => x.StatusCode == "NS" && x.ExchID == symbol.ExchID && x.StkId == symbol.TradeCode).ToList())
                {
                    TryFill(record, symbol);
                }
                return true;
            }, 0);
        }

        internal void PlaceOrder(long internalAcctId, long batchSerialNo, char exchId, string stkId, char bsType, long qty, double price)
        {
            Run(() => NewOrder(internalAcctId, batchSerialNo, exchId, stkId, bsType, qty, price), 0);
        }

        internal void Withdraw(List<OrderRecordBase> records)
        {
            Run(() =>
            {
                foreach (OrderRecordBase record in records.Where(x => x.StatusCode == "NS"))
                {
                    record.StatusCode = "DS";
                    _changedRecords.Add(record);
                }
                return true;
            }, 0);
        }

        /// <summary>登记查询工具，返回该账户已有的记录</summary>
        internal List<OrderRecordBase> Attach(IRecordListener listener, long internalAcctId)
        {
            lock (_sync)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
                return _records.Where(x => x.InternalAcctId == internalAcctId).ToList();
            }
        }

        /// <summary>登记批次代理，返回批次的明细行（未知批次为空）和已有记录</summary>
        internal List<Detail> AttachBatch(IRecordListener listener, long internalAcctId, long batchSerialNo, out List<OrderRecordBase> records)
        {
            lock (_sync)
            {
                _listeners.Add(listener);
                records = _records.Where(x => x.InternalAcctId == internalAcctId && x.BatchSerialNo == batchSerialNo).ToList();
                Batch batch;
                if (!_batches.TryGetValue(batchSerialNo, out batch) || batch.InternalAcctId != internalAcctId)
                {
                    return new List<Detail>();
                }
                return batch.Lines.ToList();
            }
        }

        internal void Detach(IRecordListener listener)
        {
            lock (_sync)
            {
                _listeners.Remove(listener);
            }
        }

        /// <summary>清空委托、批次、套利和登记的工具（测试用）</summary>
        internal void Clear()
        {
            lock (_sync)
            {
                _records.Clear();
                _batches.Clear();
                _cases.Clear();
                _listeners.Clear();
                _lastSerialNo = 0;
                _lastBatchNo = 0;
            }
        }

        /// <summary>在锁内执行，离开锁后依次引发持仓变化和记录变化</summary>
        private T Run<T>(Func<T> action, int timeoutMs)
        {
            if (!Monitor.TryEnter(_sync, timeoutMs > 0 ? timeoutMs : System.Threading.Timeout.Infinite))
            {
                throw new TimeoutException("交易服务繁忙");
            }
            T result;
            List<SPositionRecord> positions;
            List<OrderRecordBase> records;
            List<IRecordListener> listeners;
            try
            {
                result = action();
            }
            finally
            {
                positions = _changedPositions.Distinct().ToList();
                records = _changedRecords.Distinct().ToList();
                listeners = _listeners.ToList();
                _changedPositions.Clear();
                _changedRecords.Clear();
                Monitor.Exit(_sync);
            }
            foreach (SPositionRecord position in positions)
            {
                position.RaisePositionChanged();
            }
            foreach (OrderRecordBase record in records)
            {
                record.RaiseChanged();
                foreach (IRecordListener listener in listeners)
                {
                    listener.OnRecord(record);
                }
            }
            return result;
        }

        #endregion

        #region 报文

        private object Handle(object request)
        {
            ETFArbTRDOrderREQ order = request as ETFArbTRDOrderREQ;
            if (order != null)
            {
                return Order(order);
            }
            QRYETFArbInfoREQ query = request as QRYETFArbInfoREQ;
            if (query != null)
            {
                return QueryCases(query.InternalAcctId);
            }
            QRYCustTradingFeeREQ fee = request as QRYCustTradingFeeREQ;
            if (fee != null)
            {
                return QueryFees(fee.InternalAcctId);
            }
            throw new NotSupportedException("未知请求: " + (request == null ? "null" : request.GetType().Name));
        }

        private ETFArbTRDTradeOrderANS Order(ETFArbTRDOrderREQ request)
        {
            AccountInfo account = Account(request.InternalAcctId);
            List<Detail> details = request.ETFOrderDetailsGroup.Items.ToList();
            DateTime now = Clock(request.ExchID);
            ArbCase arbCase;
            if (request.ArbitrageNo == 0)
            {
                // 新套利：当日编号；首个请求只有基金一行时为折价
                arbCase = new ArbCase
                {
                    Info = new CaseInfo
                    {
                        InternalAcctId = account.InternalAcctId,
                        AcctID = account.AcctID,
                        ArbitrageNo = _cases.Count(x => x.OrderTime.Date == now.Date) + 1,
                        ArbitrageType = details.Count == 1 && details[0].StkID == request.StkID ? 1 : 0,
                        ExchID = request.ExchID,
                        FundCode = request.FundCode,
                        OrderQty = request.OrderQty,
                        OrderTime = now.ToString("yyyy-MM-dd HH:mm:ss")
                    },
                    OrderTime = now
                };
                _cases.Add(arbCase);
            }
            else
            {
                arbCase = _cases.LastOrDefault(x => x.Info.ArbitrageNo == request.ArbitrageNo && x.Info.InternalAcctId == request.InternalAcctId);
                if (arbCase == null)
                {
                    throw new ArgumentException("未知套利号: " + request.ArbitrageNo);
                }
            }
            long batchSerialNo = ++_lastBatchNo;
            _batches[batchSerialNo] = new Batch { InternalAcctId = account.InternalAcctId, Lines = details };
            arbCase.Info.OptStatus = request.OptStatus;
            arbCase.Batches.Add(new CaseBatch { ArbitrageNo = arbCase.Info.ArbitrageNo, OptStatus = request.OptStatus, BatchSerialNo = batchSerialNo });
            foreach (Detail detail in details)
            {
                if (request.OptStatus == 2)
                {
                    // 申赎先受理（NS），结果在应答之后才作为回报到达，如同交易所异步处理
                    OrderRecordBase record = NewRecord(account.InternalAcctId, batchSerialNo, detail.ExchID, detail.StkID, detail.BSType, 13, detail.OrderPrice, detail.OrderQty);
                    record.StatusCode = "NS";
                    Defer(() => Run(() => CreateOrRedeem(record, detail), 0));
                }
                else
                {
                    NewOrder(account.InternalAcctId, batchSerialNo, detail.ExchID, detail.StkID, detail.BSType, detail.OrderQty, detail.OrderPrice);
                }
            }
            return new ETFArbTRDTradeOrderANS { BatchSerialNo = batchSerialNo, ArbitrageNo = arbCase.Info.ArbitrageNo };
        }

        private QRYETFArbInfoANS QueryCases(long internalAcctId)
        {
            QRYETFArbInfoANS answer = new QRYETFArbInfoANS
            {
                ETFArbitragingInfosGroup = new QRYETFArbInfoANS.ETFArbitragingInfos(),
                ETFArbBatchSerialNoGroupGroup = new QRYETFArbInfoANS.ETFArbBatchSerialNoGroup()
            };
            foreach (ArbCase arbCase in _cases.Where(x => x.Info.InternalAcctId == internalAcctId && x.OrderTime.Date == Clock(x.Info.ExchID).Date))
            {
                answer.ETFArbitragingInfosGroup.Add(arbCase.Info);
                answer.ETFArbBatchSerialNoGroupGroup.AddRange(arbCase.Batches);
            }
            return answer;
        }

        private static QRYCustTradingFeeANS QueryFees(long internalAcctId)
        {
            QRYCustTradingFeeANS answer = new QRYCustTradingFeeANS();
            AccountInfo account = AccountCenter.Instance.GetAccount(internalAcctId);
            if (account != null)
            {
                answer.CustTradingFeeGroup.AddRange(account.Account.Fees);
            }
            return answer;
        }

        #endregion

        #region 委托与申赎

        /// <summary>限价委托：卖超过可卖量（扣除挂着的卖单）、停牌、无行情时废单，否则挂单并试撮合</summary>
        private bool NewOrder(long internalAcctId, long batchSerialNo, char exchId, string stkId, char bsType, long qty, double price)
        {
            SymbolBase symbol = QuotationCenter.QuotCenter.GetSymbol(exchId + stkId);
            SPositionRecord position = Position(internalAcctId, stkId, exchId);
            long sellable = Sellable(position) - _records.Where(x => x.StatusCode == "NS" && x.BSType == 'S' && x.InternalAcctId == internalAcctId
                && x.ExchID == exchId && x.StkId == stkId).Sum(x => x.OrderQty);
            bool accepted = symbol != null && symbol.Status != SymbolStatus.Suspended && qty > 0 && price > 0
                && (bsType == 'B' || (bsType == 'S' && qty <= sellable));
            OrderRecordBase record = NewRecord(internalAcctId, batchSerialNo, exchId, stkId, bsType, 0, price, qty);
            record.StatusCode = accepted ? "NS" : "NF";
            if (accepted)
            {
                TryFill(record, symbol);
            }
            return accepted;
        }

        /// <summary>买价不低于卖一（或卖价不高于买一）时按对手价全部成交</summary>
        private void TryFill(OrderRecordBase record, SymbolBase symbol)
        {
            bool buy = record.BSType == 'B';
            double price = buy ? symbol.SellPrice1 : symbol.BuyPrice1;
            if (price <= 0 || (buy ? record.OrderPrice < price - 1e-9 : record.OrderPrice > price + 1e-9))
            {
                return;
            }
            SPositionRecord position = Position(record.InternalAcctId, record.StkId, record.ExchID);
            if (!buy && record.OrderQty > Sellable(position))
            {
                return;
            }
            record.KnockQty = record.OrderQty;
            record.TotalReckoningAmt = (buy ? -1 : 1) * record.OrderQty * price;
            record.StatusCode = "FL";
            MovePosition(position, buy ? 0 : -record.OrderQty, buy ? record.OrderQty : 0, 0);
            _changedRecords.Add(record);
        }

        private bool CreateOrRedeem(OrderRecordBase record, Detail detail)
        {
            ETFSymbol etf = QuotationCenter.QuotCenter.ETFSymbols.FirstOrDefault(x => x.ExchID == detail.ExchID && x.TradeCode == detail.StkID);
            SymbolBase fund = etf == null ? null : QuotationCenter.QuotCenter.GetSymbol(etf.TargetCode);
            long internalAcctId = record.InternalAcctId;
            long units = detail.OrderQty;
            bool done = fund != null && units > 0
                && (detail.BSType == 'A' ? Create(internalAcctId, etf, fund, units) : detail.BSType == 'R' && Redeem(internalAcctId, etf, fund, units));
            record.StatusCode = done ? "EA" : "NF";
            if (done)
            {
                double unitValue = etf.NAVperCU != 0 ? etf.NAVperCU : etf.CreationRedemptionUnit * fund.ClosePrice;
                record.KnockQty = units;
                record.TotalReckoningAmt = (detail.BSType == 'A' ? -1 : 1) * units * unitValue;
            }
            _changedRecords.Add(record);
            return done;
        }

        // 在调用方的同步上下文（WPF 界面线程）上稍后执行，没有时交给线程池
        private static void Defer(Action action)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
                context.Post(x => action(), null);
            else
                ThreadPool.QueueUserWorkItem(x => action());
        }

        /// <summary>申购：'0' 成份股须足额；'0'/'1' 成份股按持有量记入 ETFKnockQty，基金可用增加</summary>
        private bool Create(long internalAcctId, ETFSymbol etf, SymbolBase fund, long units)
        {
            foreach (ETFConstituent constituent in etf.Constituents.Where(x => x.ReplaceFlag == '0'))
            {
                if (Available(Position(internalAcctId, constituent.StkID, constituent.ExchID)) < Need(constituent, units))
                {
                    return false;
                }
            }
            foreach (ETFConstituent constituent in etf.Constituents.Where(x => x.ReplaceFlag == '0' || x.ReplaceFlag == '1'))
            {
                SPositionRecord position = Position(internalAcctId, constituent.StkID, constituent.ExchID);
                long used = Math.Min(Need(constituent, units), Math.Max(Available(position), 0));
                if (used > 0)
                {
                    MovePosition(position, 0, 0, used);
                }
            }
            MovePosition(Position(internalAcctId, fund.TradeCode, fund.ExchID), units * etf.CreationRedemptionUnit, 0, 0);
            return true;
        }

        /// <summary>赎回：基金可赎回量（含当日买入）须足额；基金份额记入 ETFKnockQty，'0'/'1' 成份股可用增加</summary>
        private bool Redeem(long internalAcctId, ETFSymbol etf, SymbolBase fund, long units)
        {
            SPositionRecord fundPosition = Position(internalAcctId, fund.TradeCode, fund.ExchID);
            long shares = units * etf.CreationRedemptionUnit;
            if (Available(fundPosition) < shares)
            {
                return false;
            }
            MovePosition(fundPosition, 0, 0, shares);
            foreach (ETFConstituent constituent in etf.Constituents.Where(x => x.ReplaceFlag == '0' || x.ReplaceFlag == '1'))
            {
                MovePosition(Position(internalAcctId, constituent.StkID, constituent.ExchID), Need(constituent, units), 0, 0);
            }
            return true;
        }

        #endregion

        #region 辅助

        private OrderRecordBase NewRecord(long internalAcctId, long batchSerialNo, char exchId, string stkId, char bsType, int orderMode, double price, long qty)
        {
            OrderRecordBase record = new OrderRecordBase
            {
                OrigSerialNo = ++_lastSerialNo,
                BatchSerialNo = batchSerialNo,
                InternalAcctId = internalAcctId,
                ExchID = exchId,
                StkId = stkId,
                BSType = bsType,
                OrderMode = orderMode,
                OrderPrice = price,
                OrderQty = qty,
                OrderTime = Clock(exchId)
            };
            _records.Add(record);
            _changedRecords.Add(record);
            return record;
        }

        private void MovePosition(SPositionRecord position, long usable, long tdOpen, long etfKnock)
        {
            position.Move(usable, tdOpen, etfKnock);
            _changedPositions.Add(position);
        }

        private static AccountInfo Account(long internalAcctId)
        {
            AccountInfo account = AccountCenter.Instance.GetAccount(internalAcctId);
            if (account == null)
            {
                throw new ArgumentException("未知账户: " + internalAcctId);
            }
            return account;
        }

        private static SPositionRecord Position(long internalAcctId, string stkId, char exchId)
        {
            return ((SAcctPosition)Account(internalAcctId).Account.Position).GetRecord(stkId, exchId);
        }

        private static long Available(SPositionRecord position)
        {
            return position.UsableQty + position.TdOpenQty - position.ETFKnockQty;
        }

        /// <summary>可卖：不超过可用，也不超过申赎之后余下的数量</summary>
        private static long Sellable(SPositionRecord position)
        {
            return Math.Min(position.UsableQty, Available(position));
        }

        private static long Need(ETFConstituent constituent, long units)
        {
            return (long)Math.Round(constituent.ExecuteQty * units);
        }

        private static DateTime Clock(char exchId)
        {
            MarketInfo market = QuotationCenter.QuotCenter.GetMarket(exchId);
            return market == null ? DateTime.Now : market.Now;
        }

        #endregion
    }
}
