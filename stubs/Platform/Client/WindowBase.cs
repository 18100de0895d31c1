// Stand-in for the trading platform's window base (Cubic.Wizard): ControlBase raises property changes
// and the "<Property>Changed" events that windows declare; WindowBase is a control that the platform
// hosts in a WPF Window (Show/ShowDialog), with the platform's life-cycle calls (first activation,
// load, theme change, dispose on close) and template switching by key.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CRootGUI.Common;

namespace Cubic.Wizard
{
    /// <summary>控件基类：属性变更通知</summary>
    public class ControlBase : ContentControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 依赖属性的通用回调：通知 PropertyChanged，并触发子类声明的 "属性名Changed" 事件
        /// （PropertyChangedHandler 类型的字段式事件，经反射取窗口类自己的委托字段）
        /// </summary>
        public static void DefaultPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ControlBase;
            if (control != null)
            {
                control.OnPropertyChanged(e.Property.Name);
            }
            FieldInfo field = d.GetType().GetField(e.Property.Name + "Changed", BindingFlags.Instance | BindingFlags.NonPublic);
            var handler = field != null ? field.GetValue(d) as PropertyChangedHandler : null;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>命令属性的回调：同上，并让界面重新询问命令可否执行</summary>
        public static void DefaultControlCommandChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DefaultPropertyChangedCallback(d, e);
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>联动触发的来源</summary>
    public class TriggerInfo
    {
    }

    /// <summary>窗口所在的父窗口信息</summary>
    public class ParentWindowInfo
    {
        private readonly WindowBase _owner;

        internal ParentWindowInfo(WindowBase owner)
        {
            _owner = owner;
        }

        /// <summary>承载窗口，没有时为应用主窗口</summary>
        public Window MainWindow
        {
            get
            {
                Window window = _owner.Window;
                if (window == null && Application.Current != null)
                {
                    window = Application.Current.MainWindow;
                }
                return window;
            }
        }
    }

    /// <summary>平台窗口基类：由平台放进一个 WPF Window 显示</summary>
    public class WindowBase : ControlBase
    {
        private Window _hostWindow;   // Show/ShowDialog 新建的承载窗口
        private Window _window;       // 正在跟随其事件的窗口（承载窗口或所在的窗口）
        private bool _firstActived;
        private string _templateKey;

        public WindowBase()
        {
            AutoDisposed = true;
            Loaded += WindowBase_Loaded;
        }

        /// <summary>窗口关闭时是否调用 OnDispose</summary>
        public bool AutoDisposed { get; set; }

        /// <summary>对话框结果，ShowDialog 返回它</summary>
        public bool? DialogResult { get; set; }

        /// <summary>承载窗口的标题</summary>
        public string Title { get; set; }

        /// <summary>承载本控件的 WPF 窗口，未显示时为 null</summary>
        public Window Window
        {
            get { return _window ?? _hostWindow ?? System.Windows.Window.GetWindow(this); }
        }

        public ParentWindowInfo ParentWindow
        {
            get { return new ParentWindowInfo(this); }
        }

        /// <summary>按资源键切换模板（ControlTemplate）</summary>
        public string TemplateKey
        {
            get { return _templateKey; }
            set
            {
                _templateKey = value;
                ApplyTemplateKey();
            }
        }

        /// <summary>在名称范围内找元素，找不到再到当前模板里找</summary>
        public T GetElementByName<T>(string name) where T : class
        {
            var element = FindName(name) as T;
            if (element == null && Template != null)
            {
                ApplyTemplate();
                element = Template.FindName(name, this) as T;
            }
            return element;
        }

        public void Close()
        {
            Window window = Window;
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>非模态显示；已显示时激活。owner 为 WindowBase 或 Window</summary>
        public void Show(object owner, bool topmost)
        {
            if (_hostWindow != null)
            {
                _hostWindow.Topmost = topmost;
                _hostWindow.Activate();
                return;
            }
            CreateHostWindow(owner, topmost).Show();
        }

        /// <summary>模态显示，返回 DialogResult。owner 为 WindowBase 或 Window</summary>
        public bool? ShowDialog(object owner)
        {
            DialogResult = null;
            CreateHostWindow(owner, false).ShowDialog();
            return DialogResult;
        }

        public virtual void OnDispose()
        {
            Detach();
        }

        /// <summary>联动：把值写到同名（不分大小写）的可写属性</summary>
        public virtual void OnTrigger(TriggerInfo source, string name, object value)
        {
            PropertyInfo property = GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            property.SetValue(this, value, null);
        }

        /// <summary>窗口第一次激活</summary>
        protected virtual void OnFirstActived()
        {
            MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>放进窗口并加载后</summary>
        protected virtual void OnLoaded()
        {
            ApplyTemplateKey();
        }

        /// <summary>换肤后：按新资源重新取模板</summary>
        protected virtual void OnWindowSkinsChanged(object sender, ThemeChangedArgs e)
        {
            ApplyTemplateKey();
        }

        private static Window OwnerWindowOf(object owner)
        {
            var window = owner as Window;
            if (window != null)
            {
                return window;
            }
            var element = owner as DependencyObject;
            return element != null ? System.Windows.Window.GetWindow(element) : null;
        }

        private void ApplyTemplateKey()
        {
            if (string.IsNullOrEmpty(_templateKey))
            {
                return;
            }
            var template = TryFindResource(_templateKey) as ControlTemplate;
            if (template != null)
            {
                Template = template;
            }
        }

        private Window CreateHostWindow(object owner, bool topmost)
        {
            var window = new Window();
            window.Content = this;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.Topmost = topmost;
            window.Title = Title;
            Window ownerWindow = OwnerWindowOf(owner);
            if (ownerWindow != null && ownerWindow.IsLoaded)
            {
                window.Owner = ownerWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.Closed += HostWindow_Closed;
            _hostWindow = window;
            return window;
        }

        private void HostWindow_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= HostWindow_Closed;
            // 取下内容，本控件可再次被承载（如 AutoDisposed = false 的窗口）
            window.Content = null;
            _hostWindow = null;
        }

        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = System.Windows.Window.GetWindow(this);
            if (window == null || window == _window)
            {
                return;
            }
            Detach();
            _window = window;
            window.Activated += Window_Activated;
            window.Closed += Window_Closed;
            WPFApplication.Current.ThemesChanged += Application_ThemesChanged;
            // WPF 先激活后加载，所以窗口此时可能已是激活状态
            if (window.IsActive)
            {
                RaiseFirstActived();
            }
            OnLoaded();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            RaiseFirstActived();
        }

        private void RaiseFirstActived()
        {
            if (!_firstActived)
            {
                _firstActived = true;
                OnFirstActived();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Detach();
            if (AutoDisposed)
            {
                OnDispose();
            }
        }

        private void Application_ThemesChanged(object sender, ThemeChangedArgs e)
        {
            OnWindowSkinsChanged(sender, e);
        }

        private void Detach()
        {
            if (_window == null)
            {
                return;
            }
            _window.Activated -= Window_Activated;
            _window.Closed -= Window_Closed;
            WPFApplication.Current.ThemesChanged -= Application_ThemesChanged;
            _window = null;
        }
    }
}
