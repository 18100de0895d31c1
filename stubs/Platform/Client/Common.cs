// Stand-in for the trading platform's common client library (CRootGUI.Common): the UI dispatcher,
// text drawing, exact money arithmetic, the parameterless change delegate, a locked observable
// collection, and the application's theme switching (WPFApplication).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Cubic.Wizard;

namespace CRootGUI.Common
{
    /// <summary>属性变化事件的委托</summary>
    public delegate void PropertyChangedHandler();

    /// <summary>界面调度器</summary>
    public static class CommonDispatcher
    {
        /// <summary>应用的调度器，没有应用时为当前线程的调度器</summary>
        public static Dispatcher Dispatcher
        {
            get { return Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher; }
        }
    }

    public static class DrawingHelper
    {
        /// <summary>按 TextBlock 的文字与字体，在 origin 处画出文字</summary>
        public static void DrawText(TextBlock text, Point origin, Brush brush, DrawingContext dc)
        {
            var typeface = new Typeface(text.FontFamily, text.FontStyle, text.FontWeight, text.FontStretch);
            var formatted = new FormattedText(text.Text ?? string.Empty, CultureInfo.CurrentUICulture, text.FlowDirection,
                typeface, text.FontSize, brush, VisualTreeHelper.GetDpi(text).PixelsPerDip);
            dc.DrawText(formatted, origin);
        }
    }

    /// <summary>金额运算：以 decimal 计算，避免二进制浮点误差</summary>
    public struct ExDouble
    {
        private readonly decimal _value;

        private ExDouble(decimal value)
        {
            _value = value;
        }

        public static implicit operator ExDouble(double value)
        {
            return new ExDouble((decimal)value);
        }

        public static explicit operator double(ExDouble value)
        {
            return (double)value._value;
        }

        public static ExDouble operator +(ExDouble a, ExDouble b)
        {
            return new ExDouble(a._value + b._value);
        }

        public static ExDouble operator *(ExDouble a, ExDouble b)
        {
            return new ExDouble(a._value * b._value);
        }
    }

    /// <summary>增删改加锁的 ObservableCollection</summary>
    public class RWObservableCollection<T> : ObservableCollection<T>
    {
        private readonly object _sync = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (_sync)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (_sync)
            {
                base.RemoveItem(index);
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (_sync)
            {
                base.SetItem(index, item);
            }
        }

        protected override void ClearItems()
        {
            lock (_sync)
            {
                base.ClearItems();
            }
        }
    }

    public class ThemeChangedArgs : EventArgs
    {
    }

    /// <summary>应用级服务：主题（"Dark"/"Light"）切换</summary>
    public class WPFApplication
    {
        private static readonly WPFApplication _current = new WPFApplication();

        private readonly List<IProductTheme> _productThemes = new List<IProductTheme>();
        private readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();

        public static WPFApplication Current
        {
            get { return _current; }
        }

        public event EventHandler<ThemeChangedArgs> ThemesChanged;

        /// <summary>登记产品主题，换主题时并入其资源</summary>
        public void RegisterProductTheme(IProductTheme theme)
        {
            _productThemes.Add(theme);
        }

        /// <summary>换主题（"Dark"/"Light"）：替换并入应用资源的字典，再通知 ThemesChanged</summary>
        public void ChangeTheme(string themeName)
        {
            foreach (ResourceDictionary dictionary in _merged)
            {
                Application.Current.Resources.MergedDictionaries.Remove(dictionary);
            }
            _merged.Clear();
            foreach (IProductTheme theme in _productThemes)
            {
                AddDictionary(theme.GetIconResourceDictionary(themeName));
                AddDictionary(theme.GetThemeResourceDictionary(themeName));
            }
            EventHandler<ThemeChangedArgs> handler = ThemesChanged;
            if (handler != null)
            {
                handler(this, new ThemeChangedArgs());
            }
        }

        private void AddDictionary(ResourceDictionary dictionary)
        {
            if (dictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
                _merged.Add(dictionary);
            }
        }
    }
}
