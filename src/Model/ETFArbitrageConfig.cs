/*
 * XML root for this window's saved app configuration, adding a SymbolID string to AppConfigRoot.
 */
using System.Windows;
using CRootGUI.Common.Helpers;
using Cubic.Account;
using Cubic.Config;
using Cubic.GlobalInfo;
using Cubic.Wizard;
using System.Xml.Serialization;

namespace ETFArbitragingWindow.Model
{
    [XmlRoot]
    public class ETFArbitrageConfig : AppConfigRoot
    {
        public string SymbolID { get; set; }
    }
}
