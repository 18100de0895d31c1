/*
 * Checks how a basket line derives its execute, can-subscribe and gap quantities from the
 * constituent's replace flag, suspension and the account position. It also checks how the basket's
 * cash-replacement amount changes once creation has started. Both tests build a premium case on
 * the MarketTest market and read stock A's line through Item.
 */
using Cubic.Quotation;
using ETFArbitragingWindow.Model;
using Xunit;

namespace ETFArbitragingWindow.Tests
{
    /// <summary>
    /// 成分股行：按持仓与替代标志定股数，现金替代金额
    /// </summary>
    public class BasketItemTests : MarketTest
    {
        [Theory]
        // 需 100 × 2 = 200；持有 50 + 20 − 10 = 60；缺 140
        [InlineData('0', false, 200, 60, 140, true)]
        // 停牌：不委托，也不计持仓
        [InlineData('0', true, 0, 0, 0, true)]
        // '3' 锁定：保留宣告股数，不计持仓，不可勾选
        [InlineData('3', false, 200, 0, 0, false)]
        // '4' 锁定且不委托（与 '2' 同）
        [InlineData('4', false, 0, 0, 0, false)]
        public void Quantities_FollowReplaceFlagAndPosition(char flag, bool suspended, long execute, long canSubscript, long gap, bool checkable)
        {
            // Constituents[0] is stock A. The flag is set before NewCase so that the case is built
            // with it.
            Etf.Constituents[0].ReplaceFlag = flag;
            if (suspended)
                StkA.Status = SymbolStatus.Suspended;

            var item = Item(NewCase(DPFlag.Premium, new PriceInfo()), StkA);

            Assert.Equal(execute, item.ExecuteQty);
            Assert.Equal(canSubscript, item.CanSubscriptQty);
            Assert.Equal(gap, item.GapQty);
            // Toggling IsChecked and checking whether the value actually changed tells a checkable
            // line from a locked one.
            bool before = item.IsChecked;
            item.IsChecked = !before;
            Assert.Equal(checkable, item.IsChecked != before);
        }

        [Fact]
        public void CashReplaceAmount_FixedBeforeCreation_UnfilledPartAtLastPriceAfter()
        {
            // 不持有 A、B：买入数量即宣告股数 200、400
            Position(StkA).ETFKnockQty = 0;
            Position(StkA).TdOpenQty = 0;
            Position(StkA).UsableQty = 0;
            Position(StkB).UsableQty = 0;
            // WorkingPrices leaves the A and B buys resting at the bid, so they are still unfilled
            // when creation starts.
            var arbitrage = NewCase(DPFlag.Premium, WorkingPrices(DPFlag.Premium));
            Assert.True(arbitrage.BuyStkOrFund());
            // 申赎前只有 C：1500 × 2
            Assert.Equal(3000, arbitrage.Basket.ApplyCashReplaceAmt, 6);

            // Reports creation as started, which switches '0' and '1' lines to the last-price
            // calculation.
            arbitrage.OrderComplete(Sender.AROperater);

            // 申赎开始后 '0'、'1' 按未成交股数 × 最新价：A 200 × 10 + B 400 × 20 + C 3000 = 13000
            Assert.Equal(13000, arbitrage.Basket.ApplyCashReplaceAmt, 6);
            // A 成交后只剩 B 与 C：8000 + 3000
            CrossAsk(StkA);
            Assert.Equal(0, Item(arbitrage, StkA).ApplyCashReplaceAmt, 6);
            Assert.Equal(11000, arbitrage.Basket.ApplyCashReplaceAmt, 6);
        }
    }
}
