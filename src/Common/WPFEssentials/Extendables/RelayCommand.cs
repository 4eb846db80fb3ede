using System;
using System.Windows.Input;

namespace Alreto.Common.WPFEssentials.Extendables
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other objects 
    /// by invoking delegates. The default return 
    /// value for the CanExecute method is 'true'.
    /// </summary>
    internal class RelayCommand<T> : ICommand
    {
        #region Fields



        /// <summary>
        /// execute is never null after construction, and canExecute is never null either.
        /// </summary>
        readonly Action<T> execute = null;
        readonly Action<Exception> _onExecuteFailure = null;
        readonly Func<Exception, bool> _onCanExecuteFailure = null;
        readonly Func<T, bool> canExecute = null;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command with failure handlers.
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="onExecuteFailure"></param>
        /// <param name="onCanExecuteFailure"></param>
        /// <param name="canExecute"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public RelayCommand(Action<T> execute, Action<Exception> onExecuteFailure, Func<Exception, bool> onCanExecuteFailure = null, Func<T, bool> canExecute = null)
        {
            // A missing canExecute means the command is always executable. Both failure handlers
            // may stay null.
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute ?? (_ => true);
            _onCanExecuteFailure = onCanExecuteFailure;
            _onExecuteFailure = onExecuteFailure;
        }

        /// <summary>
        /// Creates a new command without failure handlers.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null) : this(execute, null, null, canExecute)
        {

        }
        #endregion // Constructors



        #region ICommand Members

        /// <summary>
        /// Forwarded to CommandManager.RequerySuggested, so WPF decides when to requery. This class
        /// has no way to raise the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            try
            {
                // A null parameter passes default(T), so a value-type T does not fail the unboxing
                // cast. A parameter of the wrong type throws and is caught below.
                return parameter == null ? canExecute.Invoke(default(T)) : canExecute.Invoke((T)parameter);
            }
            catch(Exception e)
            {
                // Any exception from the cast or the predicate disables the command, unless the
                // failure handler returns true.
                return _onCanExecuteFailure != null && _onCanExecuteFailure(e);
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // Exceptions from the cast or the action go to the failure handler. With no
                // handler they are swallowed.
                execute.Invoke((T)parameter);
            }
            catch(Exception e)
            {
                _onExecuteFailure?.Invoke(e);
            }
        }
        #endregion
    }


    /// <summary>
    /// Parameterless form. The command parameter is ignored in both Execute and CanExecute.
    /// </summary>
    internal class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// A null canExecute means the command is always executable.
        /// </summary>
        public RelayCommand(Action execute, Action<Exception> onExecuteFailure, Func<Exception, bool> onCanExecuteFailure = null, Func<bool> canExecute = null) : base(a => execute.Invoke(), onExecuteFailure, onCanExecuteFailure, a => canExecute == null || canExecute.Invoke())
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute = null) : base(a => execute.Invoke(), a => canExecute == null || canExecute.Invoke())
        {
        }
    }
}
