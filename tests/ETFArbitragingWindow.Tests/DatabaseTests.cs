/*
 * Exercises the local database the way the window uses it. A connection pool is created through
 * the platform proxy with ETFArbitrageDBUpdater. Operating records are saved with InsertOrUpdate,
 * opportunities are cleared and reinserted, and a price-info row is stored and read back. The pool
 * is opened twice on the same file so that the second session shows the data survived reopening.
 * The data folder is a unique temporary directory that finally removes whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using BLToolkit.Data.Linq;
using ETFArbitragingWindow.DBModel;
using InternalDevInterface;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 本地库：操作记录与套利机会，按 DefaultWindow 的用法
    /// </summary>
    public class DatabaseTests
    {
        [Fact]
        public void OperatingRecords_KeepTodayNewestFirst_AndOpportunitiesAreReplaced()
        {
            // The GUID suffix gives each run its own folder, so no earlier run's file is reused.
            var folder = Path.Combine(Path.GetTempPath(), "etfarb-" + Guid.NewGuid().ToString("N"));
            // The data folder is set before the proxy is obtained and the pool created.
            InternalDevPlatformProxyProvider.DataFolder = folder;
            var proxy = InternalDevPlatformProxyProvider.GetProxyInstance("test");
            var today = DateTime.Today;
            try
            {
                using (var pool = proxy.CreateDBConnectionPool<ETFArbitrageDBUpdater>("ETFArbitrage.db", "pw"))
                using (pool.GetConnection())
                {
                    // Yesterday's record exists only to be removed by the Delete in the second
                    // session.
                    Save(today.AddDays(-1).AddHours(14), 7, Operating.SellFund);
                    Save(today.AddHours(9.5), 1, Operating.BuyStock);
                    Save(today.AddHours(10), 2, Operating.BuyFund);
                    // 同一时刻再存：更新而非新增
                    Save(today.AddHours(9.5), 1, Operating.Subscribe);
                    OPPORTUNE.Records.Insert(() => new OPPORTUNE { OpportuneTime = today.AddHours(9.6), DPFlag = 0 });
                    OPPORTUNE.Records.Insert(() => new OPPORTUNE { OpportuneTime = today.AddHours(9.7), DPFlag = 1 });
                    PRICEINFO.Records.Insert(() => new PRICEINFO { SymbolID = "1510050", IsBuyPrice = true, BuyFundPrice = 1.2, SellFundPrice = 1.3, SellFundPriceStrategy = "AT" });
                }

                // 重开：表结构不再重建，数据仍在
                using (var pool = proxy.CreateDBConnectionPool<ETFArbitrageDBUpdater>("ETFArbitrage.db", "pw"))
                using (pool.GetConnection())
                {
                    // Removes every record dated before today, as the window does, so only the two
                    // rows from today remain.
                    OPERATINGRECORD.Records.Delete(x => x.OptTime < DateTime.Today);
                    // Newest first: 10:00, then 9:30. The 9:30 row holds Subscribe, which shows
                    // the second save replaced BuyStock.
                    var rows = (from x in OPERATINGRECORD.Records orderby x.OptTime descending select x).ToList();
                    Assert.Equal(new[] { today.AddHours(10), today.AddHours(9.5) }, rows.Select(x => x.OptTime));
                    Assert.Equal(new[] { Operating.BuyFund, Operating.Subscribe }, rows.Select(x => x.Operating));
                    Assert.Equal("1510050 50ETF", rows[0].CodeInfo);

                    // Delete with no filter empties the table, so only the 11:00 opportunity
                    // inserted next remains.
                    OPPORTUNE.Records.Delete();
                    OPPORTUNE.Records.Insert(() => new OPPORTUNE { OpportuneTime = today.AddHours(11), DPFlag = 1 });
                    var opportune = Assert.Single(OPPORTUNE.Records.ToList());
                    Assert.Equal(today.AddHours(11), opportune.OpportuneTime);

                    // 价格轴：是否为价格与价格、策略一并存取
                    var priceInfo = Assert.Single(PRICEINFO.Records.ToList());
                    Assert.True(priceInfo.IsBuyPrice);
                    Assert.Equal(1.2, priceInfo.BuyFundPrice);
                    Assert.Equal("AT", priceInfo.SellFundPriceStrategy);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // 与 DefaultWindow 关闭时的保存相同
        private static void Save(DateTime time, int arbitrageNo, Operating operating)
        {
            // InsertOrUpdate takes the row to insert and the update to apply when a matching row
            // exists. Both set the same fields, so a repeated save overwrites the earlier
            // operation, as the two 9:30 saves show.
            OPERATINGRECORD.Records.InsertOrUpdate(() => new OPERATINGRECORD
                {
                    ArbitrageNo = arbitrageNo, CodeInfo = "1510050 50ETF", Operating = operating,
                    OptTime = time, InternalAccountID = 1, AccountID = "A001"
                }, x => new OPERATINGRECORD
                {
                    ArbitrageNo = arbitrageNo, CodeInfo = "1510050 50ETF", Operating = operating,
                    OptTime = time, InternalAccountID = 1, AccountID = "A001"
                });
        }
    }
}
