/*
 * Tests manual and automatic order handling on the buy leg. WithdrawOrder cancels working lines,
 * FillOrder re-sends the shortfall at a price strategy, and AutoFill runs a timer that withdraws
 * after an interval and refills at the auto-fill price. WorkingPrices makes every buy line rest at
 * the bid so there is something to cancel, and CrossAsk fills a line on demand. Codes reads each
 * line's records in sending order: NS working, DS withdrawn, FL filled.
 */
using System.Linq;
using System.Threading;
using Cubic.Quotation;
using ETFArbitragingWindow.Model;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 篮子与基金腿的补单、撤单、自动撤补和只显示未完成
    /// </summary>
    public class LegOperationTests : MarketTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Withdraw_ThenFill_CompletesTheBuyLeg(bool premium)
        {
            var flag = premium ? DPFlag.Premium : DPFlag.Discount;
            var arbitrage = NewCase(flag, WorkingPrices(flag));
            Assert.True(arbitrage.BuyStkOrFund());
            // Before any withdrawal each line holds a single working record.
            Assert.All(BuyLines(arbitrage), x => Assert.Equal("NS", Codes(x)));

            if (premium)
                arbitrage.Basket.WithdrawOrder();
            else
                arbitrage.FundOperater.WithdrawOrder();

            // Withdrawn lines get status '1', and the case stays Buying because nothing has
            // filled.
            Assert.All(BuyLines(arbitrage), x => Assert.Equal("DS", Codes(x)));
            Assert.All(arbitrage.Basket.AllBasketItems.Where(x => x.Item != null), x => Assert.Equal('1', x.Status));
            Assert.Equal(OptStatus.Buying, arbitrage.OptStatus);

            // 按卖一补足差额，即时成交
            if (premium)
                arbitrage.Basket.FillOrder("S1");
            else
                arbitrage.FundOperater.FillOrder("S1");

            // The refill is a new record after the withdrawn one, so Codes reads DS then FL.
            Assert.All(BuyLines(arbitrage), x => Assert.Equal("DS,FL", Codes(x)));
            Assert.Equal(OptStatus.BuyCompleted, arbitrage.OptStatus);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AutoFill_WithdrawsAfterTheInterval_AndRefills(bool premium)
        {
            var flag = premium ? DPFlag.Premium : DPFlag.Discount;
            var arbitrage = NewCase(flag, WorkingPrices(flag));
            Assert.True(arbitrage.BuyStkOrFund());

            // 撤单间隔 0：第一次计时即撤单
            StartAutoFill(arbitrage, 0);

            // AutoFill acts from a timer, so the test polls with WaitFor for up to ten seconds.
            Assert.True(WaitFor(() => arbitrage.OptStatus == OptStatus.BuyCompleted));
            Assert.All(BuyLines(arbitrage), x => Assert.Equal("DS,FL", Codes(x)));
            // Auto-fill is expected to switch itself off once the leg is complete.
            Assert.False(arbitrage.Basket.IsAutoFill || arbitrage.FundOperater.IsAutoFill);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithdrawDuringAutoFill_RefillsAtOnceAtTheAutoFillPrice(bool premium)
        {
            var flag = premium ? DPFlag.Premium : DPFlag.Discount;
            var arbitrage = NewCase(flag, WorkingPrices(flag));
            Assert.True(arbitrage.BuyStkOrFund());
            // 撤单间隔 60 秒：计时器不动作，补单只能来自撤单回报 DS
            StartAutoFill(arbitrage, 60);

            if (premium)
                arbitrage.Basket.WithdrawOrder();
            else
                arbitrage.FundOperater.WithdrawOrder();

            Assert.Equal(OptStatus.BuyCompleted, arbitrage.OptStatus);
            foreach (var line in BuyLines(arbitrage))
            {
                Assert.Equal("DS,FL", Codes(line));
                // The refill price equals the current ask, following the S1 auto-fill strategy
                // rather than the original B1 price.
                Assert.Equal(QuotationCenter.QuotCenter.GetSymbol(line.ExchID + line.StkID).SellPrice1, line.Records.Last().OrderPrice);
            }
        }

        [Fact]
        public void StopAutoFill_LeavesWorkingOrdersAlone_AndUnlocksTheCheckBoxes()
        {
            var arbitrage = NewCase(DPFlag.Premium, WorkingPrices(DPFlag.Premium));
            Assert.True(arbitrage.BuyStkOrFund());
            var basket = arbitrage.Basket;
            var itemA = Item(arbitrage, StkA);
            // Interval 0 with AutoFill(1) would withdraw on the first timer tick if the timer kept
            // running.
            basket.BasketWithdrawInterval = 0;
            basket.AutoFill(1);
            // 自动撤补期间不能改勾选
            itemA.IsChecked = false;
            Assert.True(itemA.IsChecked);

            basket.StopAutoFill();
            // 计时器每秒一次：停止后不再撤单
            Thread.Sleep(1500);

            Assert.False(basket.IsAutoFill);
            // Every line still reads NS only, so no withdrawal happened after StopAutoFill.
            Assert.All(BuyLines(arbitrage), x => Assert.Equal("NS", Codes(x)));
            itemA.IsChecked = false;
            Assert.False(itemA.IsChecked);
            // 替代标志 '2' 锁定，停止后仍不可勾选
            Assert.False(Item(arbitrage, StkC).IsCheckedChangeEnable);
        }

        [Fact]
        public void OnlyShowRunning_HidesFilledItems()
        {
            var arbitrage = NewCase(DPFlag.Premium, WorkingPrices(DPFlag.Premium));
            Assert.True(arbitrage.BuyStkOrFund());
            // All three lines are listed while A and B are working and C is not ordered.
            Assert.Equal(3, arbitrage.Basket.BasketItems.Count);

            // A 的买单挂在买一 9.99，卖一降到 9.99 后成交
            CrossAsk(StkA);

            Assert.Equal('2', Item(arbitrage, StkA).Status);
            // With IsOnlyShowRunning on, A drops out once filled, and C stays although it was
            // never ordered.
            Assert.Equal(new[] { StkB, StkC }, arbitrage.Basket.BasketItems.Select(x => x.Symbol));
            arbitrage.Basket.IsOnlyShowRunning = false;
            Assert.Equal(3, arbitrage.Basket.BasketItems.Count);
        }

        // 自动追价按卖一，撤单间隔 interval 秒；篮子撤单后 60 秒内不重撤（补单只来自撤单回报 DS）
        private static void StartAutoFill(Arbitrage arbitrage, int interval)
        {
            // A premium case drives the basket and a discount case the fund line, and each has its
            // own interval and strategy properties.
            if (arbitrage.DPFlag == DPFlag.Premium)
            {
                arbitrage.Basket.BasketWithdrawInterval = interval;
                arbitrage.Basket.BasketAutoFillPriceStrategy = "S1";
                arbitrage.Basket.AutoFill(60);
            }
            else
            {
                arbitrage.FundOperater.FundWithdrawInterval = interval;
                arbitrage.FundOperater.FundAutoFillPriceStrategy = "S1";
                arbitrage.FundOperater.AutoFill();
            }
        }
    }
}
