using System;
using System.Collections;
using System.Collections.Generic;
using Cubic.Quotation;
using Cubic.Quotation.ChartBase;

namespace ETFArbitragingWindow.Chart
{
    /// <summary>
    /// 分时数据代理：订阅一个代码，每次行情初始化或更新时复制其分时线、开盘价、昨收价和交易时段，
    /// 然后发出 OnRefresh
    /// </summary>
    public class ChartProxy : IDisposable
    {
        // 分时线随最新价变化；昨收为纵轴基准
        private static readonly SymbolField[] SubscribeFields = new[]
            {
                SymbolField.LastPrice, SymbolField.ClosePrice
            };

        private readonly SubscribeProxy _subscribeProxy = new SubscribeProxy(SubscribeFields);

        /// <summary>
        /// Refilled in place under its SyncRoot, the lock readers take (DefaultWindow.RefreshView).
        /// </summary>
        private readonly List<ChartItem> _dataSource = new List<ChartItem>();

        private List<DateTime> _marketTimes = new List<DateTime>();

        public ChartProxy()
        {
            _subscribeProxy.Init = _subscribeProxy.Update = SubscribeProxyOnUpdate;
        }

        /// <summary>
        /// 数据刷新后发出，在行情线程上
        /// </summary>
        public event Action OnRefresh;

        public SymbolBase Symbol { get; private set; }

        /// <summary>
        /// 当日分时线，最早的在前
        /// </summary>
        public List<ChartItem> DataSource
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// 开盘价
        /// </summary>
        public double DayOpenPrice { get; private set; }

        /// <summary>
        /// 昨收价
        /// </summary>
        public double DayClosePrice { get; private set; }

        /// <summary>
        /// 市场当日的交易时段边界：开盘、上午收盘、下午开盘……
        /// </summary>
        public List<DateTime> MarketTimes
        {
            get { return _marketTimes; }
        }

        /// <summary>
        /// 最后交易时刻（收盘）
        /// </summary>
        public DateTime LastTime { get; private set; }

        /// <summary>
        /// 换订阅的代码；订阅时即刷新一次
        /// </summary>
        public void SetSymbol(SymbolBase symbol)
        {
            if (Symbol != null)
            {
                _subscribeProxy.UnSubscribe(new List<SymbolBase> { Symbol });
            }
            Symbol = symbol;
            _subscribeProxy.Subscribe(new List<SymbolBase> { symbol });
        }

        /// <summary>
        /// 每分钟的最高价
        /// </summary>
        public List<MinuteData> GetHighPriceDataSource()
        {
            List<MinuteData> result = new List<MinuteData>();
            lock (((ICollection)_dataSource).SyncRoot)
            {
                foreach (ChartItem item in _dataSource)
                {
                    result.Add(new MinuteData(item.OccurTime, item.HighPrice));
                }
            }
            return result;
        }

        public void Dispose()
        {
            if (!_subscribeProxy.IsDisposed)
            {
                _subscribeProxy.UnSubscribeAll();
                _subscribeProxy.Dispose();
            }
        }

        private void SubscribeProxyOnUpdate(object sender, UpdateEventArgs e)
        {
            // A late update of a symbol that was replaced is dropped.
            SymbolBase symbol = Symbol;
            if (symbol == null || e.Symbol == null || e.Symbol.ServerCode != symbol.ServerCode)
            {
                return;
            }

            lock (((ICollection)_dataSource).SyncRoot)
            {
                _dataSource.Clear();
                if (e.Symbol.MinuteBars != null)
                {
                    _dataSource.AddRange(e.Symbol.MinuteBars);
                }
                DayOpenPrice = e.Symbol.OpenPrice;
                DayClosePrice = e.Symbol.ClosePrice;
            }

            // A new list each time, so a reader holding the old one is not disturbed.
            List<DateTime> marketTimes = new List<DateTime>();
            if (e.Symbol.Market != null && e.Symbol.Market.TradingTimes != null)
            {
                DateTime date = e.Symbol.Market.Now.Date;
                foreach (TimeSpan time in e.Symbol.Market.TradingTimes)
                {
                    marketTimes.Add(date + time);
                }
            }
            _marketTimes = marketTimes;
            LastTime = marketTimes.Count > 0 ? marketTimes[marketTimes.Count - 1] : DateTime.MinValue;

            Action handler = OnRefresh;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
