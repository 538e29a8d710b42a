/*
 * Adapts two delegates to ICommand so a WPF control can run an action and ask whether it may run,
 * both with the control's command parameter.
 */
using System;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Neither delegate is checked: both must be non-null, since CanExecute and Execute call
        /// them directly and a null one would throw when used.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Tells bound controls to ask CanExecute again, after state that the predicate reads has changed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
