// Stand-in for the trading platform's plug-in interface (InternalDevInterface): per-product proxies
// that create a plug-in's XML config and SQLite database under the data folder, write its error log,
// and run its quit actions when the host application exits. The WPF Application is named only in
// ApplicationExitHook, used only when WPF is already loaded, so tests can use the rest.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using CRootGUI.Common.Database;
using Cubic.Config;

namespace InternalDevInterface
{
    public static class InternalDevPlatformProxyProvider
    {
        private static readonly Dictionary<string, InternalDevPlatformProxy> _proxies = new Dictionary<string, InternalDevPlatformProxy>();
        private static readonly List<Action> _quitActions = new List<Action>();
        private static string _dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        private static bool _exitHooked;

        /// <summary>配置、数据库与日志所在目录</summary>
        public static string DataFolder
        {
            get { return _dataFolder; }
            set { _dataFolder = value; }
        }

        /// <summary>每个产品号一个代理</summary>
        public static InternalDevPlatformProxy GetProxyInstance(string productId)
        {
            lock (_proxies)
            {
                InternalDevPlatformProxy proxy;
                if (!_proxies.TryGetValue(productId, out proxy))
                {
                    proxy = new InternalDevPlatformProxy(productId);
                    _proxies[productId] = proxy;
                }
                return proxy;
            }
        }

        /// <summary>平台退出：依次执行登记的退出动作（每个一次）</summary>
        internal static void Dispose()
        {
            Action[] actions;
            lock (_quitActions)
            {
                actions = _quitActions.ToArray();
                _quitActions.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }

        internal static void RemoveProxy(InternalDevPlatformProxy proxy)
        {
            lock (_proxies)
            {
                _proxies.Remove(proxy.ProductId);
            }
        }

        internal static void AddQuitAction(Action action)
        {
            lock (_quitActions)
            {
                _quitActions.Add(action);
            }
            // 只有进程里已有 WPF 时才接应用退出事件（测试机上没有 WPF）
            bool wpfLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
            if (wpfLoaded && !_exitHooked)
            {
                _exitHooked = ApplicationExitHook.Hook();
            }
        }
    }

    /// <summary>应用退出时执行退出动作；单独成类，没有 WPF 的进程不会载入它</summary>
    internal static class ApplicationExitHook
    {
        internal static bool Hook()
        {
            if (Application.Current == null)
            {
                return false;
            }
            Application.Current.Exit += Application_Exit;
            return true;
        }

        private static void Application_Exit(object sender, ExitEventArgs e)
        {
            InternalDevPlatformProxyProvider.Dispose();
        }
    }

    /// <summary>一个产品的平台代理</summary>
    public class InternalDevPlatformProxy
    {
        private static readonly object _logSync = new object();

        internal InternalDevPlatformProxy(string productId)
        {
            ProductId = productId;
        }

        internal string ProductId { get; private set; }

        /// <summary>载入 "数据目录/appName/xmlFile"，没有文件时新建；Save 写回该文件</summary>
        public T CreateAppConfig<T>(string xmlFile, string appName) where T : AppConfigRoot, new()
        {
            string file = Path.Combine(InternalDevPlatformProxyProvider.DataFolder, appName, xmlFile);
            T config = XmlFile.ReadOrCreate<T>(file);
            config.FilePath = file;
            return config;
        }

        /// <summary>打开（或新建）"数据目录/dbFile"，执行 T 登记而未执行的结构更新</summary>
        public DBConnectionPool CreateDBConnectionPool<T>(string dbFile, string password) where T : DBUpdater
        {
            // password 不用：Microsoft.Data.Sqlite 的明文 SQLite 不支持加密
            Directory.CreateDirectory(InternalDevPlatformProxyProvider.DataFolder);
            var pool = new DBConnectionPool(Path.Combine(InternalDevPlatformProxyProvider.DataFolder, dbFile));
            pool.Update(typeof(T));
            return pool;
        }

        public void LogErrMsg(Exception ex)
        {
            WriteLog(ex.ToString());
        }

        public void LogErrMsg(string format, params object[] args)
        {
            WriteLog(args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args));
        }

        /// <summary>平台退出时执行</summary>
        public void RegisterQuitAction(Action action)
        {
            InternalDevPlatformProxyProvider.AddQuitAction(action);
        }

        /// <summary>释放代理：之后 GetProxyInstance 给出新的代理</summary>
        public void Dispose()
        {
            InternalDevPlatformProxyProvider.RemoveProxy(this);
        }

        private void WriteLog(string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, ProductId, message);
            Trace.WriteLine(line);
            lock (_logSync)
            {
                Directory.CreateDirectory(InternalDevPlatformProxyProvider.DataFolder);
                File.AppendAllText(Path.Combine(InternalDevPlatformProxyProvider.DataFolder, "error.log"), line + Environment.NewLine);
            }
        }
    }
}
