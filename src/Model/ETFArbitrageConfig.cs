using System.Windows;
using ClientPlatformInterfaceBase;
using CRootGUI.Common.Helpers;
using Cubic.Account;
using Cubic.Config;
using Cubic.Config.QuerySetting;
using Cubic.GlobalInfo;
using Cubic.Wizard;
using ETFArbitragingWindow.BasketCalCulator;
using ETFArbitragingWindow.BasketCalCulator.Interface;
using System.Xml.Serialization;
using Message = ETFArbMessages.Message;
using OrderNumbersInTrade = ETFArbMessages.OrderNumbersInTrade;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// Per-window config saved as XML, holding the symbol shown.
    /// </summary>
    [XmlRoot]
    public class ETFArbitrageConfig : AppConfigRoot
    {
        public string SymbolID { get; set; }
    }
}
