using System;

namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// View model of a wizard step. Every action is disabled unless the step's view model allows
    /// it, because the states throw for the actions they don't override.
    /// </summary>
    public abstract class StateViewModel : BindableViewModel
    {
        /// <summary>
        /// Raised when the step's actions may have become enabled or disabled.
        /// </summary>
        public event EventHandler EvaluateCommands;

        /// <summary>
        /// Called by the view once this view model is its DataContext.
        /// </summary>
        public virtual void Loaded()
        {
        }

        protected void RaiseEvaluateCommands()
        {
            EvaluateCommands?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool CanExecuteCancel() => false;

        public virtual bool CanExecuteExit() => false;

        public virtual bool CanExecuteInstall() => false;

        public virtual bool CanExecuteNext() => false;

        public virtual bool CanExecuteBack() => false;

        public virtual bool CanExecuteRunMigrations() => false;

        public virtual bool CanExecuteSkipMigrations() => false;

        public virtual bool CanExecuteModify() => false;

        public virtual bool CanExecuteUpgrade() => false;
    }
}
