// Stand-in for the trading platform's control commands and product-theme interface (Cubic.Wizard):
// the commands that window buttons bind to, and what a plug-in implements to supply its theme
// resources to WPFApplication.
using System;
using System.Windows;
using System.Windows.Input;
using CRootGUI.Common.Commands;

namespace Cubic.Wizard
{
    /// <summary>窗口按钮绑定的命令</summary>
    public interface IControlCommand : ICommand
    {
    }

    /// <summary>执行与判断都以命令本身为参数的命令</summary>
    public class ControlCommand : DelegateCommandBase, IControlCommand
    {
        private readonly Action<ControlCommand> _execute;
        private readonly Func<ControlCommand, bool> _canExecute;

        /// <param name="isAsync">调用方都传 false：同步执行</param>
        /// <param name="key">命令标识，本替身不用</param>
        public ControlCommand(Action<ControlCommand> execute, Func<ControlCommand, bool> canExecute = null, bool isAsync = false, string key = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(this);
        }

        public override void Execute(object parameter)
        {
            _execute(this);
        }
    }

    /// <summary>产品主题：按主题名给出图标与主题资源字典</summary>
    public interface IProductTheme
    {
        ResourceDictionary GetIconResourceDictionary(string themename);

        ResourceDictionary GetThemeResourceDictionary(string themename);
    }
}
