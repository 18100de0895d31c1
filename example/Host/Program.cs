// The start of the plug-in outside the trading client: does the platform's part and no more.
// It loads the stand-in platform's data file (quotes, ETFs, the logged-in account), registers the
// plug-in's themes and shows DefaultWindow the way the platform does, through WindowBase.Show.
using System;
using System.IO;
using System.Windows;
using CRootGUI.Common;
using Cubic;
using ETFArbitragingWindow;

namespace ETFArbitragingHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application { ShutdownMode = ShutdownMode.OnLastWindowClose };
            PlatformData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "platform.json"));
            WPFApplication.Current.RegisterProductTheme(new ThemeMgr());
            WPFApplication.Current.ChangeTheme("Dark");
            app.Startup += (sender, e) => new DefaultWindow().Show(null, false);
            app.Run();
        }
    }
}
