/*
 * Checks both the PriceInfo given at construction and ChangePriceInfo. Buy-side settings price the
 * buy leg and sell-side settings price the sell leg. A given price flagged by IsBuyPrice or
 * IsSellPrice takes precedence over a strategy, and a leg already ordered keeps its price.
 */
using System.Linq;
using ETFArbitragingWindow.Model;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 价格设置：买入腿用买方设置，卖出腿用卖方设置，只作用于尚未委托的腿
    /// </summary>
    public class PriceTests : MarketTest
    {
        [Fact]
        public void Premium_PricesReachTheLegsNotYetOrdered()
        {
            var arbitrage = NewCase(DPFlag.Premium, new PriceInfo());
            var fundItem = arbitrage.FundOperater.FundItems[0];

            // IsSellPrice makes SellFundPrice the price of the fund sell, used in place of a
            // strategy.
            arbitrage.ChangePriceInfo(new PriceInfo { BuyStkPriceStrategy = "S2", IsSellPrice = true, SellFundPrice = 6.80 });

            // 卖二：A 10.01，B 20.02；基金卖出用指定价
            Assert.Equal(10.01, Item(arbitrage, StkA).Price, 6);
            Assert.Equal(20.02, Item(arbitrage, StkB).Price, 6);
            Assert.Equal(6.80, fundItem.Price, 6);
            Assert.True(arbitrage.BuyStkOrFund());
            Assert.Equal(new[] { 10.01, 20.02 }, BuyLines(arbitrage).Select(x => x.Records[0].OrderPrice));

            // B1 for the basket is expected to be ignored because the basket has been sent; the
            // unsent fund line takes B2.
            arbitrage.ChangePriceInfo(new PriceInfo { BuyStkPriceStrategy = "B1", SellFundPriceStrategy = "B2" });

            // 已委托的篮子不变；基金改按买二 6.69
            Assert.Equal("S2", Item(arbitrage, StkA).PriceStrategy);
            Assert.Equal(10.01, Item(arbitrage, StkA).Price, 6);
            // The fund's bids are 6.70 and 6.69, so B2 is 6.69.
            Assert.Equal(6.69, fundItem.Price, 6);
        }

        [Fact]
        public void Discount_FixedFundPriceWinsOverItsStrategy()
        {
            var arbitrage = NewCase(DPFlag.Discount,
                new PriceInfo { IsBuyPrice = true, BuyFundPrice = 6.68, BuyFundPriceStrategy = "S5", SellStkPriceStrategy = "B2" });

            // 卖出篮子按买二：A 9.98
            Assert.Equal(9.98, Item(arbitrage, StkA).Price, 6);
            Assert.True(arbitrage.BuyStkOrFund());

            // 6.68 低于卖一 6.71，挂单
            var record = BuyLines(arbitrage)[0].Records.Single();
            Assert.Equal(6.68, record.OrderPrice, 6);
            Assert.Equal("NS", record.StatusCode);
        }
    }
}
