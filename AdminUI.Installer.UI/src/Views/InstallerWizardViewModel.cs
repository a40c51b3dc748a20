using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;

namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// The window's view model: shows the current step and turns its buttons into commands that
    /// the step's view model enables.
    /// </summary>
    public class InstallerWizardViewModel : BindableViewModel
    {
        private readonly InstallerWizard wizard;
        private readonly IDispatcher dispatcher;
        private StateViewModel associatedViewModel;

        public InstallerWizardViewModel(InstallerWizard wizard, IDispatcher dispatcher)
        {
            this.wizard = wizard ?? throw new ArgumentNullException(nameof(wizard));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            // Each command asks the current step; with no step, "== true" turns the null into
            // false, so every button is disabled.
            Cancel = new RelayCommand(wizard.Cancel, () => CurrentStateViewModel?.CanExecuteCancel() == true);
            Exit = new RelayCommand(wizard.Exit, () => CurrentStateViewModel?.CanExecuteExit() == true);
            Install = new RelayCommand(wizard.Install, () => CurrentStateViewModel?.CanExecuteInstall() == true);
            Next = new RelayCommand(wizard.Next, () => CurrentStateViewModel?.CanExecuteNext() == true);
            Back = new RelayCommand(wizard.Back, () => CurrentStateViewModel?.CanExecuteBack() == true);
            RunMigrations = new RelayCommand(wizard.RunMigrations, () => CurrentStateViewModel?.CanExecuteRunMigrations() == true);
            SkipMigrations = new RelayCommand(wizard.SkipMigrations, () => CurrentStateViewModel?.CanExecuteSkipMigrations() == true);
            Modify = new RelayCommand(wizard.Modify, () => CurrentStateViewModel?.CanExecuteModify() == true);
            Upgrade = new RelayCommand(wizard.Upgrade, () => CurrentStateViewModel?.CanExecuteUpgrade() == true);

            // OnStateChange attaches to each new step without detaching the old one;
            // RemoveStateViewModelAssociation must run first, or the old step keeps raising these
            // commands.
            wizard.NotifyStateChange += OnStateChange;
        }

        /// <summary>
        /// Not stored here: always read from the wizard, so it follows state changes without a
        /// field to keep in step.
        /// </summary>
        public StateViewModel CurrentStateViewModel => wizard.CurrentStateViewModel;

        public IRelayCommand Cancel { get; }

        public IRelayCommand Exit { get; }

        public IRelayCommand Install { get; }

        public IRelayCommand Next { get; }

        public IRelayCommand Back { get; }

        public IRelayCommand RunMigrations { get; }

        public IRelayCommand SkipMigrations { get; }

        public IRelayCommand Modify { get; }

        public IRelayCommand Upgrade { get; }

        /// <summary>
        /// Stops listening to the step being left.
        /// </summary>
        public void RemoveStateViewModelAssociation()
        {
            if (associatedViewModel != null)
            {
                associatedViewModel.EvaluateCommands -= OnEvaluateCommands;
                associatedViewModel = null;
            }
        }

        private void OnStateChange(object sender, EventArgs e)
        {
            // Overwrites the previous association without unsubscribing it; see
            // RemoveStateViewModelAssociation.
            associatedViewModel = CurrentStateViewModel;
            if (associatedViewModel != null)
            {
                associatedViewModel.EvaluateCommands += OnEvaluateCommands;
            }

            // Raised on every state change, since the new step may enable different buttons from
            // the old one.
            OnPropertyChanged(nameof(CurrentStateViewModel));
            RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Steps re-evaluate from background tasks too, and commands must be raised on the UI
        /// thread.
        /// </summary>
        private void OnEvaluateCommands(object sender, EventArgs e)
        {
            dispatcher.ToUIThread(RaiseCanExecuteChanged);
        }

        private void RaiseCanExecuteChanged()
        {
            // All nine commands are raised together; a command added in the constructor must be
            // added here too, or its button never refreshes.
            foreach (var command in new[] { Cancel, Exit, Install, Next, Back, RunMigrations, SkipMigrations, Modify, Upgrade })
            {
                command.RaiseCanExecuteChanged();
            }
        }
    }
}
