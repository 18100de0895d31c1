// Stand-in for the platform's quotation centre (Cubic.Quotation): markets, symbols with five
// levels and minute bars, ETFs with their constituents, and quote subscriptions. The data comes
// from PlatformData.Load or is put in by a test; Publish tells subscribers (and the trade
// server) that a symbol's quote changed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cubic.Quotation.ChartBase;
using Cubic.Trade;

namespace Cubic.Quotation.ChartBase
{
    /// <summary>一根分钟线</summary>
    public class ChartItem
    {
        public DateTime OccurTime { get; set; }
        public double OpenPrice { get; set; }
        public double HighPrice { get; set; }
        public double LowPrice { get; set; }
        public double ClosePrice { get; set; }
        public long Volume { get; set; }
    }
}

namespace Cubic.Quotation
{
    /// <summary>市场状态，1 = 休市</summary>
    public enum MarketStatus
    {
        Trading = 0,
        Closed = 1,
        PreClose = 2
    }

    public enum SymbolStatus
    {
        Normal = 0,
        Suspended = 1
    }

    /// <summary>订阅字段（只列出调用方用到的）</summary>
    public enum SymbolField
    {
        UpLimitPrice,
        DownLimitPrice,
        LastPrice,
        ClosePrice,
        InnerVolume,
        OuterVolume,
        FundChange5Vol,
        BuyPrice1, BuyPrice2, BuyPrice3, BuyPrice4, BuyPrice5,
        BuyQty1, BuyQty2, BuyQty3, BuyQty4, BuyQty5,
        SellPrice1, SellPrice2, SellPrice3, SellPrice4, SellPrice5,
        SellQty1, SellQty2, SellQty3, SellQty4, SellQty5
    }

    public class MarketInfo
    {
        private DateTime? _now;

        public MarketInfo()
        {
            TradingTimes = new List<TimeSpan>();
        }

        public char ExchID { get; set; }
        public string Name { get; set; }
        public MarketStatus Status { get; set; }

        /// <summary>市场时钟：设置过则为该固定值，否则为本机时间</summary>
        public DateTime Now
        {
            get { return _now ?? DateTime.Now; }
            set { _now = value; }
        }

        /// <summary>交易时段边界 [开1, 收1, 开2, 收2, ...]</summary>
        public List<TimeSpan> TradingTimes { get; set; }
    }

    public class MarketStatusChangedArgs : EventArgs
    {
        public MarketStatusChangedArgs(MarketInfo market)
        {
            Market = market;
        }

        public MarketInfo Market { get; private set; }
    }

    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(SymbolBase symbol)
        {
            Symbol = symbol;
        }

        public SymbolBase Symbol { get; private set; }
    }

    /// <summary>合约行情。ServerCode = ExchID + Code，TradeCode = Code。</summary>
    public class SymbolBase : INotifyPropertyChanged
    {
        public SymbolBase()
        {
            MinuteBars = new List<ChartItem>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public char ExchID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public string ServerCode
        {
            get { return ExchID + Code; }
        }

        public string TradeCode
        {
            get { return Code; }
        }

        public int Decimal { get; set; }
        public int SymbolType { get; set; }
        public MarketInfo Market { get; set; }
        public SymbolStatus Status { get; set; }

        /// <summary>停牌标志 'T' / 'F'，与 Status 一致</summary>
        public char SuspendedFlag
        {
            get { return Status == SymbolStatus.Suspended ? 'T' : 'F'; }
        }

        public double LastPrice { get; set; }
        public double OpenPrice { get; set; }
        /// <summary>昨收</summary>
        public double ClosePrice { get; set; }
        public double UpLimitPrice { get; set; }
        public double DownLimitPrice { get; set; }
        public long InnerVolume { get; set; }
        public long OuterVolume { get; set; }

        public double BuyPrice1 { get; set; }
        public double BuyPrice2 { get; set; }
        public double BuyPrice3 { get; set; }
        public double BuyPrice4 { get; set; }
        public double BuyPrice5 { get; set; }
        public long BuyQty1 { get; set; }
        public long BuyQty2 { get; set; }
        public long BuyQty3 { get; set; }
        public long BuyQty4 { get; set; }
        public long BuyQty5 { get; set; }
        public double SellPrice1 { get; set; }
        public double SellPrice2 { get; set; }
        public double SellPrice3 { get; set; }
        public double SellPrice4 { get; set; }
        public double SellPrice5 { get; set; }
        public long SellQty1 { get; set; }
        public long SellQty2 { get; set; }
        public long SellQty3 { get; set; }
        public long SellQty4 { get; set; }
        public long SellQty5 { get; set; }

        /// <summary>当日分钟线，旧的在前</summary>
        public List<ChartItem> MinuteBars { get; set; }

        public double GetLastPrice()
        {
            return LastPrice == 0 ? ClosePrice : LastPrice;
        }

        public object Clone()
        {
            SymbolBase copy = (SymbolBase)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.MinuteBars = new List<ChartItem>(MinuteBars);
            return copy;
        }

        /// <summary>买卖盘第 level 档（1..5）的价格和数量</summary>
        internal double LevelPrice(bool buySide, int level)
        {
            double[] prices = buySide
                ? new[] { BuyPrice1, BuyPrice2, BuyPrice3, BuyPrice4, BuyPrice5 }
                : new[] { SellPrice1, SellPrice2, SellPrice3, SellPrice4, SellPrice5 };
            return prices[level - 1];
        }

        internal long LevelQty(bool buySide, int level)
        {
            long[] qtys = buySide
                ? new[] { BuyQty1, BuyQty2, BuyQty3, BuyQty4, BuyQty5 }
                : new[] { SellQty1, SellQty2, SellQty3, SellQty4, SellQty5 };
            return qtys[level - 1];
        }

        internal void RaiseChanged()
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }

    /// <summary>ETF 成份股（申购赎回清单中的一行）</summary>
    public class ETFConstituent
    {
        public char ExchID { get; set; }
        public string StkID { get; set; }
        /// <summary>每个申赎单位的股数</summary>
        public double ExecuteQty { get; set; }
        /// <summary>现金替代标志 '0' 禁止 '1' 允许 '2' 必须 ...</summary>
        public char ReplaceFlag { get; set; }
        /// <summary>溢价比例</summary>
        public double PremiumRate { get; set; }
        public double ApplyCashReplaceAmt { get; set; }
        public double RedemptionCashReplaceAmt { get; set; }
    }

    /// <summary>ETF 标准合约；TargetCode 是基金交易合约的 ServerCode</summary>
    public class ETFSymbol : SymbolBase
    {
        public ETFSymbol()
        {
            Constituents = new List<ETFConstituent>();
        }

        public List<ETFConstituent> Constituents { get; set; }
        public string TargetCode { get; set; }
        public string ETFType { get; set; }
        public long CreationRedemptionUnit { get; set; }
        public double NAV { get; set; }
        public double NAVperCU { get; set; }
        public double MaxCashRatio { get; set; }
        public double EstimateSettlementCashAmt { get; set; }
        public double ExternalTotalAmount { get; set; }
    }

    public class QuotationCenter
    {
        private static readonly QuotationCenter Instance = new QuotationCenter();
        private readonly object _sync = new object();
        private readonly Dictionary<string, SymbolBase> _symbols = new Dictionary<string, SymbolBase>();
        private readonly List<SubscribeProxy> _proxies = new List<SubscribeProxy>();

        private QuotationCenter()
        {
            ETFSymbols = new List<ETFSymbol>();
            Markets = new List<MarketInfo>();
        }

        public static QuotationCenter QuotCenter
        {
            get { return Instance; }
        }

        public event EventHandler<MarketStatusChangedArgs> MarketStatusChangedEvent;

        public List<ETFSymbol> ETFSymbols { get; private set; }
        public List<MarketInfo> Markets { get; private set; }

        internal MarketInfo GetMarket(char exchId)
        {
            lock (_sync)
            {
                return Markets.FirstOrDefault(x => x.ExchID == exchId);
            }
        }

        /// <summary>按 ServerCode 取合约，未知时为 null</summary>
        public SymbolBase GetSymbol(string serverCode)
        {
            SymbolBase symbol;
            lock (_sync)
            {
                _symbols.TryGetValue(serverCode ?? string.Empty, out symbol);
            }
            return symbol;
        }

        /// <summary>加入（或替换同 ServerCode 的）合约；ETF 同时进入 ETFSymbols</summary>
        public void AddSymbol(SymbolBase symbol)
        {
            if (symbol.Market == null)
            {
                symbol.Market = GetMarket(symbol.ExchID);
            }
            lock (_sync)
            {
                SymbolBase old;
                if (_symbols.TryGetValue(symbol.ServerCode, out old))
                {
                    ETFSymbols.Remove(old as ETFSymbol);
                }
                _symbols[symbol.ServerCode] = symbol;
                if (symbol is ETFSymbol)
                {
                    ETFSymbols.Add((ETFSymbol)symbol);
                }
            }
        }

        /// <summary>该合约行情已变：通知订阅者，再让交易服务撮合它的挂单</summary>
        public void Publish(SymbolBase symbol)
        {
            List<SubscribeProxy> proxies;
            lock (_sync)
            {
                proxies = _proxies.ToList();
            }
            symbol.RaiseChanged();
            foreach (SubscribeProxy proxy in proxies)
            {
                proxy.RaiseUpdate(symbol);
            }
            TradeServer.Instance.Match(symbol);
        }

        public void SetMarketStatus(MarketInfo market, MarketStatus status)
        {
            market.Status = status;
            EventHandler<MarketStatusChangedArgs> handler = MarketStatusChangedEvent;
            if (handler != null)
            {
                handler(this, new MarketStatusChangedArgs(market));
            }
        }

        /// <summary>清空全部行情数据和订阅（测试用）</summary>
        internal void Clear()
        {
            lock (_sync)
            {
                _symbols.Clear();
                ETFSymbols.Clear();
                Markets.Clear();
                _proxies.Clear();
            }
        }

        internal void Attach(SubscribeProxy proxy)
        {
            lock (_sync)
            {
                if (!_proxies.Contains(proxy))
                {
                    _proxies.Add(proxy);
                }
            }
        }

        internal void Detach(SubscribeProxy proxy)
        {
            lock (_sync)
            {
                _proxies.Remove(proxy);
            }
        }
    }

    /// <summary>行情订阅：订阅时对每个新合约调用一次 Init，之后每次 Publish 调用 Update（sender 为合约）</summary>
    public class SubscribeProxy : IDisposable
    {
        private readonly HashSet<SymbolBase> _symbols = new HashSet<SymbolBase>();

        /// <summary>不按字段过滤：合约的每次变化都通知</summary>
        public SubscribeProxy(SymbolField[] fields)
        {
        }

        public EventHandler<UpdateEventArgs> Init { get; set; }
        public EventHandler<UpdateEventArgs> Update { get; set; }
        public bool IsDisposed { get; private set; }

        public void Subscribe(List<SymbolBase> symbols)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("SubscribeProxy");
            }
            QuotationCenter.QuotCenter.Attach(this);
            List<SymbolBase> added = new List<SymbolBase>();
            lock (_symbols)
            {
                foreach (SymbolBase symbol in symbols)
                {
                    if (symbol != null && _symbols.Add(symbol))
                    {
                        added.Add(symbol);
                    }
                }
            }
            foreach (SymbolBase symbol in added)
            {
                Raise(Init, symbol);
            }
        }

        public void SubscribeAsync(List<SymbolBase> symbols)
        {
            Subscribe(symbols);
        }

        /// <summary>callback 不用：变化经 Update 通知</summary>
        public void SubscribeAsync(SymbolBase symbol, object callback)
        {
            Subscribe(new List<SymbolBase> { symbol });
        }

        public void UnSubscribe(List<SymbolBase> symbols)
        {
            lock (_symbols)
            {
                foreach (SymbolBase symbol in symbols)
                {
                    _symbols.Remove(symbol);
                }
            }
        }

        public void UnSubscribeAll()
        {
            lock (_symbols)
            {
                _symbols.Clear();
            }
        }

        public void Dispose()
        {
            UnSubscribeAll();
            IsDisposed = true;
            QuotationCenter.QuotCenter.Detach(this);
        }

        internal void RaiseUpdate(SymbolBase symbol)
        {
            bool subscribed;
            lock (_symbols)
            {
                subscribed = _symbols.Contains(symbol);
            }
            if (subscribed)
            {
                Raise(Update, symbol);
            }
        }

        private static void Raise(EventHandler<UpdateEventArgs> handler, SymbolBase symbol)
        {
            if (handler != null)
            {
                handler(symbol, new UpdateEventArgs(symbol));
            }
        }
    }
}
