// Stand-in for the trading platform's delegate commands (CRootGUI.Common.Commands). The commands
// with two or three typed arguments take them from the command parameter as an object[]
// ({sender, eventArgs} or {sender, eventArgs, item}), in that order; EventCommand builds that
// parameter when an element's event is bound to such a command in XAML.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace CRootGUI.Common.Commands
{
    /// <summary>命令的共同部分：随 CommandManager 重新询问可否执行</summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);
    }

    /// <summary>无参数命令</summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public override void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>带一个参数的命令；参数按 T 转换（如 XAML 传来的字符串价格）</summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(CommandParameter.As<T>(parameter));
        }

        public override void Execute(object parameter)
        {
            _execute(CommandParameter.As<T>(parameter));
        }
    }

    /// <summary>参数为 object[] {arg1, arg2} 的命令（事件转命令：发送者与事件参数）</summary>
    public class DelegateCommand<T1, T2> : DelegateCommandBase
    {
        private readonly Action<T1, T2> _execute;

        public DelegateCommand(Action<T1, T2> execute)
        {
            _execute = execute;
        }

        public override void Execute(object parameter)
        {
            var args = (object[])parameter;
            _execute((T1)args[0], (T2)args[1]);
        }
    }

    /// <summary>参数为 object[] {arg1, arg2, arg3} 的命令</summary>
    public class DelegateCommand<T1, T2, T3> : DelegateCommandBase
    {
        private readonly Action<T1, T2, T3> _execute;

        public DelegateCommand(Action<T1, T2, T3> execute)
        {
            _execute = execute;
        }

        public override void Execute(object parameter)
        {
            var args = (object[])parameter;
            _execute((T1)args[0], (T2)args[1], (T3)args[2]);
        }
    }

    /// <summary>
    /// 事件转命令：元素的 EventName 事件发生时，以 {sender, e} 或 {sender, e, CommandParameter} 执行 Command
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(EventCommand));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(EventCommand));

        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.RegisterAttached("EventName", typeof(string), typeof(EventCommand), new PropertyMetadata(null, OnEventNameChanged));

        public static ICommand GetCommand(DependencyObject d) { return (ICommand)d.GetValue(CommandProperty); }
        public static void SetCommand(DependencyObject d, ICommand value) { d.SetValue(CommandProperty, value); }
        public static object GetCommandParameter(DependencyObject d) { return d.GetValue(CommandParameterProperty); }
        public static void SetCommandParameter(DependencyObject d, object value) { d.SetValue(CommandParameterProperty, value); }
        public static string GetEventName(DependencyObject d) { return (string)d.GetValue(EventNameProperty); }
        public static void SetEventName(DependencyObject d, string value) { d.SetValue(EventNameProperty, value); }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventInfo eventInfo = d.GetType().GetEvent((string)e.NewValue);
            MethodInfo onEvent = typeof(EventCommand).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Static);
            eventInfo.AddEventHandler(d, Delegate.CreateDelegate(eventInfo.EventHandlerType, onEvent));
        }

        private static void OnEvent(object sender, EventArgs e)
        {
            var d = (DependencyObject)sender;
            ICommand command = GetCommand(d);
            object parameter = d.ReadLocalValue(CommandParameterProperty) == DependencyProperty.UnsetValue
                ? new object[] { sender, e }
                : new object[] { sender, e, GetCommandParameter(d) };
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }

    internal static class CommandParameter
    {
        internal static T As<T>(object parameter)
        {
            if (parameter == null)
            {
                return default(T);
            }
            if (parameter is T)
            {
                return (T)parameter;
            }
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter.CanConvertFrom(parameter.GetType()))
            {
                return (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, parameter);
            }
            return (T)Convert.ChangeType(parameter, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
