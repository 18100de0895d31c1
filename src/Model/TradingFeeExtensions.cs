using System.Collections.Generic;
using System.Linq;
using Cubic.Account;

namespace ETFArbitragingWindow.Model
{
    public static class TradingFeeExtensions
    {
        /// <summary>
        /// 账户费率，取自 DefaultWindow.AllFees；没有匹配的行时返回费率为 0 的空行
        /// </summary>
        public static TradingFee GetCustTradingFee(this AccountInfo account, char exchId, string stkType, string tradeType, char bsType)
        {
            List<TradingFee> fees;
            TradingFee fee = null;
            if (DefaultWindow.AllFees.TryGetValue(account.InternalAcctId, out fees))
                fee = fees.FirstOrDefault(x => x.ExchID == exchId && x.StkType == stkType && x.TradeType == tradeType && x.BsType == bsType);
            return fee ?? new TradingFee();
        }
    }
}
