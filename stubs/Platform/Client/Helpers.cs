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
        private static readonly string[] _formats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy/MM/dd HH:mm:ss",
            "yyyyMMdd HH:mm:ss", "yyyyMMddHHmmss", "yyyy-MM-dd", "yyyy/MM/dd", "yyyyMMdd"
        };

        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        /// <summary>解析 "yyyy-MM-dd HH:mm:ss" 及常见写法</summary>
        public static DateTime ToDateTime(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            DateTime result;
            if (DateTime.TryParseExact(text.Trim(), _formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public static class ViewHelper
    {
        /// <summary>是否在设计器中</summary>
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>父元素：先可视树，再逻辑树，再 ContentElement 的父</summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null)
                {
                    return visualParent;
                }
            }
            DependencyObject logicalParent = LogicalTreeHelper.GetParent(child);
            if (logicalParent != null)
            {
                return logicalParent;
            }
            var contentElement = child as ContentElement;
            return contentElement != null ? ContentOperations.GetParent(contentElement) : null;
        }
    }

    public static class XamlHelper
    {
        /// <summary>"/调用方程序集名;component/路径"（反斜杠换成 /）</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Uri GetRelativeUri(string path, UriKind kind = UriKind.Relative)
        {
            string assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            string relative = path.Replace('\\', '/').TrimStart('/');
            string uri = string.Format("/{0};component/{1}", assemblyName, relative);
            if (kind == UriKind.Absolute)
            {
                uri = "pack://application:,," + uri;
            }
            return new Uri(uri, kind);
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
