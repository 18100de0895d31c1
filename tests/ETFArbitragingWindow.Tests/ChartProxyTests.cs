/*
 * Covers ChartProxy. SetSymbol copies a symbol's minute bars, open and previous close prices, and
 * the market's trading sessions, then raises OnRefresh once. OnRefresh is raised again each time
 * QuotationCenter publishes the symbol currently shown. The second test also shows that switching
 * symbols stops refreshes for the old one, and Dispose stops them altogether.
 */
using System;
using System.Linq;
using Cubic.Quotation;
using Cubic.Quotation.ChartBase;
using ETFArbitragingWindow.Chart;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 分时数据代理：分时线、开盘/昨收、交易时段、最高价序列、行情刷新
    /// </summary>
    public class ChartProxyTests : MarketTest
    {
        [Fact]
        public void SetSymbol_CopiesBarsPricesAndSessions()
        {
            using (var chart = new ChartProxy())
            {
                int refreshes = 0;
                chart.OnRefresh += () => refreshes++;

                chart.SetSymbol(Fund);

                Assert.Equal(1, refreshes);
                Assert.Equal(2, chart.DataSource.Count);
                Assert.Equal(6.65, chart.DayOpenPrice);
                Assert.Equal(6.60, chart.DayClosePrice);
                var today = DateTime.Today;
                // The four session boundaries come from the market's trading times in MarketTest,
                // placed on today's date.
                Assert.Equal(new[] { today.AddHours(9.5), today.AddHours(11.5), today.AddHours(13), today.AddHours(15) }, chart.MarketTimes);
                Assert.Equal(today.AddHours(15), chart.LastTime);
                // One high-price point per minute bar, 6.68 and 6.71, each stamped with its bar's
                // time.
                Assert.Equal(new[] { 6.68, 6.71 }, chart.GetHighPriceDataSource().Select(x => x.Price));
                Assert.Equal(today.AddHours(9.5), chart.GetHighPriceDataSource()[0].Time);
            }
        }

        [Fact]
        public void Publish_RefreshesOnlyTheCurrentSymbol_UntilDisposed()
        {
            var chart = new ChartProxy();
            int refreshes = 0;
            chart.OnRefresh += () => refreshes++;
            chart.SetSymbol(Fund);

            // A third bar added before publishing must appear as the last high-price point.
            Fund.MinuteBars.Add(new ChartItem { OccurTime = DateTime.Today.AddHours(9.5).AddMinutes(2), HighPrice = 6.72 });
            QuotationCenter.QuotCenter.Publish(Fund);
            Assert.Equal(2, refreshes);
            Assert.Equal(6.72, chart.GetHighPriceDataSource().Last().Price);

            // 换代码后旧代码的行情不再刷新
            chart.SetSymbol(StkA);
            Assert.Equal(3, refreshes);
            // Stock sets StkA's close price to its ask, 10.00.
            Assert.Equal(10.00, chart.DayClosePrice);
            QuotationCenter.QuotCenter.Publish(Fund);
            Assert.Equal(3, refreshes);

            // After Dispose, publications of even the current symbol are ignored.
            chart.Dispose();
            QuotationCenter.QuotCenter.Publish(StkA);
            Assert.Equal(3, refreshes);
        }
    }
}
