// Stand-in for the trading platform's delegate commands (CRootGUI.Common.Commands). The commands
// with two or three typed arguments take them from the command parameter as an object[]
// ({sender, eventArgs} or {sender, eventArgs, item}), in that order.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace CRootGUI.Common.Commands
{
    /// <summary>无参数命令</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>带一个参数的命令；参数按 T 转换（如 XAML 传来的字符串价格）</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(CommandParameter.As<T>(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(CommandParameter.As<T>(parameter));
        }
    }

    /// <summary>参数为 object[] {arg1, arg2} 的命令（事件转命令：发送者与事件参数）</summary>
    public class DelegateCommand<T1, T2> : ICommand
    {
        private readonly Action<T1, T2> _execute;

        public DelegateCommand(Action<T1, T2> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            object[] args = CommandParameter.Split(parameter, 2);
            _execute(CommandParameter.As<T1>(args[0]), CommandParameter.As<T2>(args[1]));
        }
    }

    /// <summary>参数为 object[] {arg1, arg2, arg3} 的命令</summary>
    public class DelegateCommand<T1, T2, T3> : ICommand
    {
        private readonly Action<T1, T2, T3> _execute;

        public DelegateCommand(Action<T1, T2, T3> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            object[] args = CommandParameter.Split(parameter, 3);
            _execute(CommandParameter.As<T1>(args[0]), CommandParameter.As<T2>(args[1]), CommandParameter.As<T3>(args[2]));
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

        internal static object[] Split(object parameter, int count)
        {
            var args = parameter as object[];
            if (args == null || args.Length != count)
            {
                throw new ArgumentException(string.Format("命令参数应为 {0} 个元素的 object[]", count), "parameter");
            }
            return args;
        }
    }
}
