/*
 * Holds process-wide static state: the window instances, a basket auto-set object, and, after
 * Initialize, the platform proxy, database pool and app config. Initialize must run before those
 * three are read, and it registers Dispose to run when the platform quits.
 */
using CRootGUI.Common.Database;
using ETFArbitragingWindow.DBModel;
using Cubic.Account;
using Cubic.Business;
using Cubic.Connection;
using Cubic.Quotation;
using Cubic.Trade;
using Cubic.Trade.BaseBusiness.Basket;
using Cubic.Trade.Tools;

namespace ETFArbitragingWindow.Model
{
    public class GlobalInfo
    {
        public static DefaultWindow MainWindowInstance { get; set; }
        public static ETFArbitrageDetail DetailWindowInstance { get; set; }

        internal static DBConnectionPool ConnectionPool { get; private set; }
        public static readonly BasketAutoSet AutoSet = new BasketAutoSet();
        internal static InternalDevInterface.InternalDevPlatformProxy PlatformProxy
        {
            get;
            private set;
        }

        internal static ETFArbitrageConfig Config { get; private set; }

        public static void Initialize()
        {
            PlatformProxy = InternalDevInterface.InternalDevPlatformProxyProvider.GetProxyInstance("000001");
            ConnectionPool = PlatformProxy.CreateDBConnectionPool<ETFArbitrageDBUpdater>("ETFArbitrage.db", "<DB_PASSWORD>");
            Config = PlatformProxy.CreateAppConfig<ETFArbitrageConfig>("ETFArbitrageConfig.xml", "ETFArbitragingWindow");
            PlatformProxy.RegisterQuitAction(Dispose);
        }

        public static void Dispose()
        {
            // Each resource is set to null after it is released, so a repeated call skips it, but
            // DefaultWindow's static info is released on every call.
            if (ConnectionPool != null)
            {
                ConnectionPool.Dispose();
                ConnectionPool = null;
            }
            DefaultWindow.DisposeStaticInfo();
            if (PlatformProxy != null)
            {
                PlatformProxy.Dispose();
                PlatformProxy = null;
            }
        }
    }
}
