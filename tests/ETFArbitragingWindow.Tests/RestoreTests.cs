/*
 * Rebuilds an Arbitrage from what the trade server recorded. A case is sent and disposed, then
 * reconstructed from the query answer's arbitrage info and batch serial numbers. Quotes are then
 * crossed to show that the restored buy leg still tracks its working orders. The second test
 * empties the batch list to show that construction throws NullReferenceException.
 */
using System;
using ETFArbitragingWindow.Model;
using ETFArbMessages;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 从服务器的套利信息与批次号恢复套利（阶段 0；阶段 2 起需 AROperater，此处不能运行）
    /// </summary>
    public class RestoreTests : MarketTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Restore_ReattachesTheWorkingBuyLeg_WhichThenCompletes(bool premium)
        {
            var flag = premium ? DPFlag.Premium : DPFlag.Discount;
            var sent = NewCase(flag, WorkingPrices(flag));
            Assert.True(sent.BuyStkOrFund());
            // 如同重开窗口：只剩服务器上的记录
            sent.Dispose();

            var answer = Query();
            var info = Assert.Single(answer.ETFArbitragingInfosGroup);
            // The restore constructor takes the server info, its batch serial numbers, the owner
            // and a price setting instead of account and ETF arguments.
            var restored = Track(new Arbitrage(info, answer.ETFArbBatchSerialNoGroupGroup, Owner, new PriceInfo()));

            Assert.Equal(flag, restored.DPFlag);
            Assert.Equal(1, restored.ArbitrageNo);
            // The order time is expected to match the market clock set in MarketTest.
            Assert.Equal(Market.Now, restored.OrderTime);
            Assert.Equal(OptStatus.Buying, restored.OptStatus);
            // Only the leg that was sent is reattached: the basket for a premium case, the fund
            // for a discount case.
            Assert.Equal(premium, restored.Basket.IsOrder);
            Assert.Equal(!premium, restored.FundOperater.IsOrder);
            Assert.All(BuyLines(restored), x => Assert.Equal("NS", Codes(x)));

            // Crossing all three symbols covers both flags; symbols outside the restored buy leg
            // have no working order to fill.
            CrossAsk(StkA);
            CrossAsk(StkB);
            CrossAsk(Fund);

            Assert.Equal(OptStatus.BuyCompleted, restored.OptStatus);
        }

        [Fact]
        public void Restore_WithItsBatchMissing_ThrowsNullReference()
        {
            Assert.True(NewCase(DPFlag.Premium, new PriceInfo()).BuyStkOrFund());
            var answer = Query();
            // With the batch numbers removed, the info has no batch to attach to.
            answer.ETFArbBatchSerialNoGroupGroup.Clear();

            // DefaultWindow.Initialize 捕获此异常，记为恢复失败
            Assert.Throws<NullReferenceException>(() =>
                new Arbitrage(answer.ETFArbitragingInfosGroup[0], answer.ETFArbBatchSerialNoGroupGroup, Owner, new PriceInfo()));
        }

        private static QRYETFArbInfoANS Query()
        {
            return (QRYETFArbInfoANS)Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(new QRYETFArbInfoREQ { InternalAcctId = AcctId }, 15000);
        }
    }
}
