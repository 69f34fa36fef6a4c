/*
 * Wraps a pair of delegates as a WPF ICommand. Execute and CanExecute pass the parameter straight
 * to them, and CanExecuteChanged is tied to CommandManager's global requery event instead of
 * keeping its own list of subscribers.
 */
using System;
using System.Windows.Input;

namespace PelviVan.clsOpravy
{
    internal class clsImplementarComandos: ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public clsImplementarComandos(Action<object> execute)
            : this(execute, null)
        {
            // nothing
        }

        public clsImplementarComandos(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            // If no predicate is given, the command can always execute.
            _canExecute = canExecute ?? (x => true);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Asks WPF to re-check CanExecute on every command hooked to RequerySuggested, not just
        /// this one.
        /// </summary>
        public void Refresh()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
