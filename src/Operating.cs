using System.Xml.Serialization;
using CRootGUI.Common.Utils;
using Cubic.Quotation;

namespace ETFArbitragingWindow
{
  /// <summary>
  /// 报价队列里的操作
  /// </summary>
  public enum Operating
  {
    /// <summary>
    /// 买入股票
    /// </summary>
    BuyStock,
    /// <summary>
    /// 申购
    /// </summary>
    Subscribe,
    /// <summary>
    /// 卖出场内ETF
    /// </summary>
    SellFund,
    /// <summary>
    /// 买入场内ETF
    /// </summary>
    BuyFund,
    /// <summary>
    /// 赎回
    /// </summary>
    Redemption,
    /// <summary>
    /// 卖出股票
    /// </summary>
    SellStock
  }
}
