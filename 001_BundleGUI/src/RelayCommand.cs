using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BundleGUI
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        /// <summary>
        /// execute must be non-null; it is stored as given and only invoked in Execute.
        /// </summary>
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// 创建一个总是可执行的命令
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            // A null canExecute makes the command always executable.
            this.canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members
        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on input
        /// and focus changes. That event holds handlers weakly, so subscribers must keep their own
        /// reference.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        /// <param name="parameter"></param>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            //返回命令是否可以运行在当前状态
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            //  执行参数传递的方法
            this.execute(parameter);
        }

        #endregion // ICommand Members
    }
}
