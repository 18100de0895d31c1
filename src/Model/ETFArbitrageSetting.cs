/*
 * Keeps process-wide defaults for arbitrage trading in static properties: price strategy codes,
 * withdraw intervals, auto-fill switches, delegation confirmation, and premium/discount alert
 * thresholds and switches.
 */
using System.Xml.Serialization;
using Cubic.Account;
using CRootGUI.Common.Helpers;
using Cubic.Config;
using Cubic.GlobalInfo;
using Cubic.Wizard;

namespace ETFArbitragingWindow.Model
{
    public class ETFArbitrageSetting
    {
        /// <summary>
        /// Runs once before any member is first used. Buy sides default to "S1" and sell sides to
        /// "B1", every withdraw interval is 5, auto-fill and both alerts are off, and delegation
        /// confirmation is on.
        /// </summary>
        static ETFArbitrageSetting()
        {
            BuyStockPriceStrategy = "S1";
            BuyFundPriceStrategy = "S1";
            SellStockPriceStrategy = "B1";
            SellFundPriceStrategy = "B1";

            BuyStockWithdrawInterval = 5;
            BuyFundWithdrawInterval = 5;
            SellStockWithdrawInterval = 5;
            SellFundWithdrawInterval = 5;

            IsBuyStkAutoFill = false;
            IsSellStkAutoFill = false;
            IsBuyFundAutoFill = false;
            IsSellFundAutoFill = false;

            IsDelegationConfirm = true;

            IsEnableDiscountAlert = false;
            IsEnablePremiumAlert = false;
        }

        #region 内部字段

        /// <summary>
        /// Static, so every reader in the process shares one value, and a write from anywhere is
        /// seen everywhere.
        /// </summary>
        public static string BuyStockPriceStrategy { get; set; }
        public static string BuyFundPriceStrategy { get; set; }
        public static string SellStockPriceStrategy { get; set; }
        public static string SellFundPriceStrategy { get; set; }

        public static int BuyStockWithdrawInterval { get; set; }
        public static int BuyFundWithdrawInterval { get; set; }
        public static int SellStockWithdrawInterval { get; set; }
        public static int SellFundWithdrawInterval { get; set; }

        public static bool IsBuyStkAutoFill { get; set; }
        public static bool IsSellStkAutoFill { get; set; }
        public static bool IsBuyFundAutoFill { get; set; }
        public static bool IsSellFundAutoFill { get; set; }

        public static bool IsDelegationConfirm { get; set; }

        /// <summary>
        /// The static constructor does not set these, so both thresholds start at 0.0 until
        /// assigned.
        /// </summary>
        public static double PremiumDiff { get; set; }
        public static double DiscountDiff { get; set; }

        public static bool IsEnablePremiumAlert { get; set; }
        public static bool IsEnableDiscountAlert { get; set; }

        #endregion
    }
}
