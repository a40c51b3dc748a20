using System;

namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// Runs an action; it can always run unless a condition is given.
    /// </summary>
    public class RelayCommand : IRelayCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no condition the command can always run; the parameter is ignored here and in
        /// Execute.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter) => execute();

        /// <summary>
        /// Raised on the calling thread; listeners then query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
