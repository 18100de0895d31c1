/*
 * Drives one arbitrage case through its stages on the MarketTest market. BuyStkOrFund sends the
 * buy leg: the basket for a premium, the fund for a discount. OrderComplete from Sender.AROperater
 * then sends the opposite sell leg, and OrderFailed stops the case. Every test calls BuyStkOrFund
 * before reporting completion or failure, because the sell leg follows a leg that was sent.
 * Publishing a quote through QuotationCenter lets working orders cross. The QRYETFArbInfoREQ query
 * shows what the trade server recorded.
 */
using System.Collections.Generic;
using System.Linq;
using Cubic.Quotation;
using ETFArbMessages;
using ETFArbitragingWindow.Model;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 一次套利的阶段：买入腿、申赎完成后的卖出腿、失败
    /// </summary>
    public class ArbitrageFlowTests : MarketTest
    {
        [Fact]
        public void Premium_BuysTheBasketAndReachesBuyCompleted()
        {
            int statusChanges = 0;
            // Track is called directly instead of NewCase so that a status callback can be passed;
            // NewCase passes null. The case is still disposed by MarketTest.Dispose.
            var arbitrage = Track(new Arbitrage(DPFlag.Premium, AcctId, EtfCode, Units, new PriceInfo(), Owner, x => statusChanges++));

            Assert.True(arbitrage.BuyStkOrFund());

            Assert.Equal(OptStatus.BuyCompleted, arbitrage.OptStatus);
            // Exactly one status notification is expected for the whole BuyStkOrFund call that
            // ends in BuyCompleted.
            Assert.Equal(1, statusChanges);
            // The first case in each freshly cleared market is expected to be number 1.
            Assert.Equal(1, arbitrage.ArbitrageNo);
            // 买入整篮宣告股数：A 100 × 2 = 200，B 400，均在卖一成交（A 10、B 20）。C 为现金替代（标志 '2'）不委托
            Assert.Equal(new long[] { 200, 400 }, BuyLines(arbitrage).Select(x => x.TotalKnockQty));
            Assert.Equal('2', Item(arbitrage, StkA).Status);
            Assert.Equal('2', Item(arbitrage, StkB).Status);
            Assert.Equal('0', Item(arbitrage, StkC).Status);
            // A starts with TdOpenQty 20 from MarketTest, so the 200 filled shares bring it to
            // 220.
            Assert.Equal(20 + 200, Position(StkA).TdOpenQty);
            Assert.Equal(400, Position(StkB).TdOpenQty);
            // 成交改了持仓：A 可申购 50 + 220 − 10 = 260，缺口 0
            Assert.Equal(260, Item(arbitrage, StkA).CanSubscriptQty);
            Assert.Equal(0, Item(arbitrage, StkA).GapQty);
            // 成本 = A 200 × 10 + B 400 × 20 + C 1500 × 2 + 现金差额 100 × 2 = 13200；
            // 卖基金 2000 份按买盘估 6.70 × 1000 + 6.69 × 1000 = 13390，收益 190，每份 0.095
            Assert.Equal(13200, arbitrage.Cost, 6);
            Assert.Equal(190, arbitrage.EstimatesRealTimeEarnings, 6);
            Assert.Equal(0.095, arbitrage.RealTimeEarningsPrice, 6);
        }

        [Fact]
        public void Discount_BuysTheFundAndReachesBuyCompleted()
        {
            var arbitrage = NewCase(DPFlag.Discount, new PriceInfo());

            Assert.True(arbitrage.BuyStkOrFund());

            Assert.Equal(OptStatus.BuyCompleted, arbitrage.OptStatus);
            // 2 × 1000 份，卖一 6.71 成交
            var line = Assert.Single(BuyLines(arbitrage));
            // A buy's reckoning amount is negative because cash leaves the account: 2000 × 6.71 =
            // 13420.
            Assert.Equal(-2000 * 6.71, line.Records.Single().TotalReckoningAmt, 6);
            Assert.Equal(2000, Position(Fund).TdOpenQty);
            // FundItems holds one line before ordering (see NothingToOrder_SendsNoRequest) and is
            // expected to be empty once the fund buy has been sent.
            Assert.Empty(arbitrage.FundOperater.FundItems);
            // The basket is the sell leg in a discount case, so it is not ordered at this stage.
            Assert.False(arbitrage.Basket.IsOrder);
            // 卖出篮子用赎回现金替代金额：1400 × 2
            Assert.Equal(2800, arbitrage.Basket.ApplyCashReplaceAmt, 6);
        }

        /// <summary>
        /// Suspended symbols are refused by the simulated server, giving line status '3'. With one
        /// of two lines refused, BuyStkOrFund returns true and the other line fills ('2'). With
        /// both refused it returns false. In either case the case stays Buying.
        /// </summary>
        [Theory]
        [InlineData(true, true, '3', '2')]
        [InlineData(false, false, '3', '3')]
        public void RefusedLines_LeaveTheCaseBuying(bool onlyOneRefused, bool expectedResult, char statusA, char statusB)
        {
            var arbitrage = NewCase(DPFlag.Premium, new PriceInfo());
            // 停牌的证券被交易服务器拒绝（NF）
            StkA.Status = SymbolStatus.Suspended;
            if (!onlyOneRefused)
                StkB.Status = SymbolStatus.Suspended;

            Assert.Equal(expectedResult, arbitrage.BuyStkOrFund());

            Assert.Equal(OptStatus.Buying, arbitrage.OptStatus);
            Assert.Equal(statusA, Item(arbitrage, StkA).Status);
            Assert.Equal(statusB, Item(arbitrage, StkB).Status);
        }

        [Fact]
        public void NothingToOrder_SendsNoRequest()
        {
            var arbitrage = NewCase(DPFlag.Discount, new PriceInfo());
            // Unchecking the only fund line leaves nothing to send.
            arbitrage.FundOperater.FundItems[0].IsChecked = false;

            Assert.False(arbitrage.BuyStkOrFund());

            Assert.False(arbitrage.FundOperater.IsOrder);
            // An empty answer from the server shows no arbitrage was recorded, so no order request
            // went out.
            var answer = (QRYETFArbInfoANS)Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(new QRYETFArbInfoREQ { InternalAcctId = AcctId }, 15000);
            Assert.Empty(answer.ETFArbitragingInfosGroup);
        }

        [Fact]
        public void CreationComplete_SendsTheFundSellOnce_AndItsFillCompletesTheCase()
        {
            // 基金按卖一 6.71 卖出：高于买一，先挂单
            var arbitrage = NewCase(DPFlag.Premium, new PriceInfo { SellFundPriceStrategy = "S1" });
            // Collects each OptStatus change in order, so the exact sequence can be checked,
            // including that the repeated OrderComplete adds no entry.
            var seen = new List<OptStatus>();
            arbitrage.PropertyChanged += (s, e) => { if (e.PropertyName == "OptStatus") seen.Add(arbitrage.OptStatus); };
            Assert.True(arbitrage.BuyStkOrFund());
            // 申购 2 单位所得 2 × 1000 份（AROperater 在 "EA" 回报时调用 OrderComplete，回报可能重复）
            Position(Fund).UsableQty = 2000;

            arbitrage.OrderComplete(Sender.AROperater);
            // The second call repeats the EA report; exactly one fund sell must result.
            arbitrage.OrderComplete(Sender.AROperater);

            var sell = Assert.Single(arbitrage.FundOperater.OrderProxy.Items).Records;
            // NS: the sell is working, not filled, because 6.71 is above the bid of 6.70.
            Assert.Equal("NS", Assert.Single(sell).StatusCode);
            Assert.Equal(OptStatus.CreationComplete, arbitrage.OptStatus);

            // 买一升到 6.71：卖单成交，2000 × 6.71
            Fund.BuyPrice1 = 6.71;
            // With the bid now 6.71, publishing the quote lets the working sell at 6.71 fill.
            QuotationCenter.QuotCenter.Publish(Fund);

            Assert.Equal(new[] { OptStatus.BuyCompleted, OptStatus.CreationComplete, OptStatus.AllCompleted }, seen);
            Assert.Equal(2000 * 6.71, sell[0].TotalReckoningAmt, 6);
            // The 2000 usable units set before completion are all used by the fill.
            Assert.Equal(0, Position(Fund).UsableQty);
            // 服务器记下两腿的阶段，恢复时据此找回：买入 0，卖出 3
            var answer = (QRYETFArbInfoANS)Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(new QRYETFArbInfoREQ { InternalAcctId = AcctId }, 15000);
            Assert.Equal(new[] { 0, 3 }, answer.ETFArbBatchSerialNoGroupGroup.Select(x => x.OptStatus));
        }

        [Fact]
        public void Discount_AfterRedemption_SellsTheStocksAndCompletes()
        {
            var arbitrage = NewCase(DPFlag.Discount, new PriceInfo());
            Assert.True(arbitrage.BuyStkOrFund());
            // 赎回 2 单位所得：A 100 × 2，B 200 × 2
            Position(StkA).UsableQty += 200;
            Position(StkB).UsableQty += 400;

            arbitrage.OrderComplete(Sender.AROperater);

            // A 200、B 400 全部在买一成交，C 现金替代不卖
            Assert.Equal(new long[] { 200, 400 }, arbitrage.Basket.OrderProxy.Items.Select(x => x.TotalKnockQty));
            Assert.Equal(OptStatus.AllCompleted, arbitrage.OptStatus);
            // 50 + 200 − 200 = 50: only the redeemed shares were sold, and the 50 held before
            // stay.
            Assert.Equal(50, Position(StkA).UsableQty);
        }

        [Fact]
        public void OrderFailed_StopsTheCase_AndALateCompletionSendsNoSellLeg()
        {
            var arbitrage = NewCase(DPFlag.Premium, new PriceInfo());
            Assert.True(arbitrage.BuyStkOrFund());

            // Failure is reported before the late completion; this order is what the test checks.
            arbitrage.OrderFailed(Sender.AROperater);
            arbitrage.OrderComplete(Sender.AROperater);

            Assert.Equal(OptStatus.Stop, arbitrage.OptStatus);
            Assert.False(arbitrage.FundOperater.IsOrder);
        }
    }
}
