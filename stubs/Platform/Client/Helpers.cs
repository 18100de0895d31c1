// Stand-in for the trading platform's helpers (CRootGUI.Common.Helpers, CRootGUI.Common.Utils):
// clock and time parsing, visual-tree and design-mode queries, XAML resource URIs, and the UI-thread
// test. DateTimeHelper names no WPF type, so non-UI code (and tests) can use it.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace CRootGUI.Common.Helpers
{
    public static class DateTimeHelper
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        /// <summary>解析服务端的 "yyyy-MM-dd HH:mm:ss"</summary>
        public static DateTime ToDateTime(string text)
        {
            return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public static class ViewHelper
    {
        /// <summary>是否在设计器中</summary>
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>父元素：先可视树，再逻辑树（如 TextBlock 里的 Run）</summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            DependencyObject visualParent = child is Visual ? VisualTreeHelper.GetParent(child) : null;
            return visualParent ?? LogicalTreeHelper.GetParent(child);
        }
    }

    public static class XamlHelper
    {
        /// <summary>"/调用方程序集名;component/路径"（反斜杠换成 /）</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Uri GetRelativeUri(string path, UriKind kind = UriKind.Relative)
        {
            string assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            return new Uri(string.Format("/{0};component/{1}", assemblyName, path.Replace('\\', '/')), kind);
        }
    }
}

namespace CRootGUI.Common.Utils
{
    public static class ApplicaionHelper
    {
        /// <summary>当前线程是否界面（应用调度器）线程</summary>
        public static bool IsInMainThread
        {
            get { return CommonDispatcher.Dispatcher.CheckAccess(); }
        }
    }
}
