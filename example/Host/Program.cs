// The start of the plug-in outside the trading client: does the platform's part and no more.
// It loads the stand-in platform's data file (quotes, ETFs, the logged-in account), registers the
// plug-in's themes and shows DefaultWindow the way the platform does, through WindowBase.Show.
// As the platform's feed does, it publishes the loaded symbols again every few seconds (prices stay
// as loaded), so what waits for a quote update runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CRootGUI.Common;
using Cubic;
using Cubic.Quotation;
using ETFArbitragingWindow;

namespace ETFArbitragingHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnLastWindowClose };
            List<SymbolBase> symbols = PlatformData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json"));
            WPFApplication.Current.RegisterProductTheme(new ThemeMgr());
            WPFApplication.Current.ChangeTheme("Dark");
            app.Startup += (sender, e) => new DefaultWindow().Show(null, false);
            var feed = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            feed.Tick += (sender, e) => symbols.ForEach(QuotationCenter.QuotCenter.Publish);
            feed.Start();
            app.Run();
        }
    }
}
