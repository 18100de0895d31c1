/*
 * Gives each test a fresh market, account and trade server. The constructor clears the shared
 * platform state and rebuilds it, and Dispose releases every tracked arbitrage case. Tests create
 * cases through NewCase or Track so that Dispose can reach them. The helpers read a case's buy-leg
 * order lines, status codes, basket items and positions, while CrossAsk and WaitFor drive fills
 * and timer behaviour. Because this state is static, test parallelization is disabled for the
 * whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Cubic;
using Cubic.Account;
using Cubic.Account.Position;
using Cubic.Quotation;
using Cubic.Quotation.ChartBase;
using Cubic.Trade;
using ETFArbitragingWindow.Model;
using Xunit;

// 测试共用平台的静态状态（行情、账户、交易服务器）
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 每个测试自己的小市场：交易所 '1'（09:30-11:30、13:00-15:00，时钟为今天 10:00）；
    /// 股票 A（替代标志 '0'，每单位 100 股）、B（'1'，200 股）、C（'2'，现金替代 申购 1500 / 赎回 1400）；
    /// ETF 510051 对应基金 510050，最小申赎单位 1000 份，每单位预估现金差额 100；
    /// 账户 1：A 可用 50、今买 20、申赎已用 10（可申购 60），B 可用 100。五档每档 1000 股。
    /// </summary>
    public abstract class MarketTest : IDisposable
    {
        protected const long AcctId = 1;
        /// <summary>
        /// Exchange ID '1' followed by the ETF code; the same prefixing appears in TargetCode.
        /// </summary>
        protected const string EtfCode = "1510051";
        protected const int Units = 2;

        protected readonly MarketInfo Market;
        protected readonly SymbolBase StkA, StkB, StkC, Fund;
        protected readonly ETFSymbol Etf;
        protected readonly ObservableCollection<Arbitrage> Owner = new ObservableCollection<Arbitrage>();
        /// <summary>
        /// Every case made through Track; all are disposed together in Dispose.
        /// </summary>
        private readonly List<Arbitrage> _cases = new List<Arbitrage>();

        protected MarketTest()
        {
            // Clearing comes first: markets, symbols and accounts are static and would otherwise
            // carry over from the previous test.
            PlatformData.Clear();
            ETFArbitrageSetting.IsDelegationConfirm = false;

            // The clock is set to 10:00 today, inside the morning session; restored cases are
            // expected to report this as their order time.
            Market = new MarketInfo { ExchID = '1', Name = "SH", Now = DateTime.Today.AddHours(10) };
            Market.TradingTimes.AddRange(new[] { Time(9, 30), Time(11, 30), Time(13, 0), Time(15, 0) });
            QuotationCenter.QuotCenter.Markets.Add(Market);

            StkA = Stock("600000", 9.99, 10.00, 0.01);
            StkB = Stock("600001", 19.98, 20.00, 0.02);
            StkC = Stock("600002", 4.99, 5.00, 0.01);
            // The fund is built like a stock so that it has the same five-level book.
            Fund = Stock("510050", 6.70, 6.71, 0.01);
            Fund.OpenPrice = 6.65;
            Fund.ClosePrice = 6.60;
            // Two minute bars for ChartProxyTests, with high prices 6.68 and 6.71.
            Fund.MinuteBars.Add(new ChartItem { OccurTime = DateTime.Today + Time(9, 30), OpenPrice = 6.65, HighPrice = 6.68, LowPrice = 6.64, ClosePrice = 6.67, Volume = 3000 });
            Fund.MinuteBars.Add(new ChartItem { OccurTime = DateTime.Today + Time(9, 31), OpenPrice = 6.67, HighPrice = 6.71, LowPrice = 6.66, ClosePrice = 6.70, Volume = 2000 });

            // CreationRedemptionUnit 1000 with Units 2 gives the 2000 fund units in the flow
            // tests. EstimateSettlementCashAmt 100 per unit adds 200 to the premium cost.
            Etf = new ETFSymbol
                {
                    ExchID = '1', Code = "510051", Name = "50ETF申赎", TargetCode = "1510050",
                    CreationRedemptionUnit = 1000, NAVperCU = 6600, EstimateSettlementCashAmt = 100
                };
            Etf.Constituents.Add(new ETFConstituent { ExchID = '1', StkID = "600000", ExecuteQty = 100, ReplaceFlag = '0' });
            Etf.Constituents.Add(new ETFConstituent { ExchID = '1', StkID = "600001", ExecuteQty = 200, ReplaceFlag = '1', PremiumRate = 0.1 });
            // C has flag '2'. It is not ordered and is valued by the set amounts, 1500 for
            // creation and 1400 for redemption, per unit.
            Etf.Constituents.Add(new ETFConstituent { ExchID = '1', StkID = "600002", ExecuteQty = 300, ReplaceFlag = '2', ApplyCashReplaceAmt = 1500, RedemptionCashReplaceAmt = 1400 });
            QuotationCenter.QuotCenter.AddSymbol(Etf);

            var account = new AccountInfo { InternalAcctId = AcctId, AcctID = "A001", Name = "测试", IsLoginCheck = true };
            account.Account.MainRegIDs['1'] = "SH001";
            account.Account.Fees.Add(new FeeData { ExchID = '1', BsType = 'B', StkType = "A0", TradeType = "0", FeeType = '0', ValueType = '1', CommisionRate = 0.0003 });
            AccountCenter.Instance.AccountInfos.Add(account);
            // A: 50 usable + 20 bought today − 10 already used for creation = 60 that can be
            // subscribed.
            var a = Position(StkA);
            a.UsableQty = 50;
            a.TdOpenQty = 20;
            a.ETFKnockQty = 10;
            Position(StkB).UsableQty = 100;
        }

        protected Arbitrage NewCase(DPFlag flag, PriceInfo priceInfo)
        {
            return Track(new Arbitrage(flag, AcctId, EtfCode, Units, priceInfo, Owner, null));
        }

        protected Arbitrage Track(Arbitrage arbitrage)
        {
            _cases.Add(arbitrage);
            return arbitrage;
        }

        // 买入腿按买一价委托：低于卖一，全部挂单
        protected static PriceInfo WorkingPrices(DPFlag flag)
        {
            // B1 prices the buy at the bid, below the ask, so every line rests unfilled.
            return flag == DPFlag.Premium ? new PriceInfo { BuyStkPriceStrategy = "B1" } : new PriceInfo { BuyFundPriceStrategy = "B1" };
        }

        protected static List<BatchOrderProxyItemInfo> BuyLines(Arbitrage arbitrage)
        {
            return (arbitrage.DPFlag == DPFlag.Premium ? arbitrage.Basket.OrderProxy : arbitrage.FundOperater.OrderProxy).Items;
        }

        protected static string Codes(BatchOrderProxyItemInfo line)
        {
            // Sorting by OrigSerialNo gives the records in sending order, so a withdraw followed
            // by a refill reads DS,FL.
            return string.Join(",", line.Records.OrderBy(x => x.OrigSerialNo).Select(x => x.StatusCode));
        }

        protected static BasketItem Item(Arbitrage arbitrage, SymbolBase symbol)
        {
            return arbitrage.Basket.AllBasketItems.First(x => x.Symbol == symbol);
        }

        protected static SPositionRecord Position(SymbolBase symbol)
        {
            // The cast assumes the account's Position is an SAcctPosition.
            var position = (SAcctPosition)AccountCenter.Instance.GetAccount(AcctId).Account.Position;
            return position.GetRecord(symbol.TradeCode, symbol.ExchID);
        }

        // 卖一降到买一并发布行情：挂在买一的买单成交
        protected static void CrossAsk(SymbolBase symbol)
        {
            // Lowering the ask to the bid makes a buy resting at the bid marketable once the quote
            // is published.
            symbol.SellPrice1 = symbol.BuyPrice1;
            QuotationCenter.QuotCenter.Publish(symbol);
        }

        protected static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Gives up after ten seconds, checking every 50 ms.
                if (watch.Elapsed.TotalSeconds > 10)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        private static TimeSpan Time(int hour, int minute)
        {
            return new TimeSpan(hour, minute, 0);
        }

        // 五档：买一向下、卖一向上每档差 tick，最新价与昨收取卖一
        private static SymbolBase Stock(string code, double bid1, double ask1, double tick)
        {
            // LastPrice and ClosePrice both take the ask, so StkA's close reads 10.00.
            var symbol = new SymbolBase { ExchID = '1', Code = code, Name = code, LastPrice = ask1, ClosePrice = ask1 };
            for (int n = 1; n <= 5; n++)
            {
                // Levels are set by reflection on BuyPrice1..5 and SellPrice1..5, rounded to three
                // decimals so that tick steps stay exact. For example, A's bids are 9.99, 9.98, …
                // and its asks 10.00, 10.01, ….
                typeof(SymbolBase).GetProperty("BuyPrice" + n).SetValue(symbol, Math.Round(bid1 - (n - 1) * tick, 3));
                typeof(SymbolBase).GetProperty("SellPrice" + n).SetValue(symbol, Math.Round(ask1 + (n - 1) * tick, 3));
                typeof(SymbolBase).GetProperty("BuyQty" + n).SetValue(symbol, 1000L);
                typeof(SymbolBase).GetProperty("SellQty" + n).SetValue(symbol, 1000L);
            }
            QuotationCenter.QuotCenter.AddSymbol(symbol);
            return symbol;
        }

        public void Dispose()
        {
            foreach (var arbitrage in _cases)
                arbitrage.Dispose();
        }
    }
}
