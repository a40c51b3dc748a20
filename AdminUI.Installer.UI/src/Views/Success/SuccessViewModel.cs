/*
 * View model for step 11, the final screen, where the user picks which migrations to run and
 * supplies connection strings. Every property writes straight through to the ISuccess state,
 * raises PropertyChanged and re-queries the Skip and Run buttons. Skip stays enabled, while Run
 * requires all three connection strings to be filled in, whichever component flags are set.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;

namespace AdminUI.Installer.UI.Views.Success
{
    public class SuccessViewModel : StepStateViewModel, IStepInformation, IButtonsRunSkip, IModifyViewModel
    {
        private readonly ISuccess state;

        public SuccessViewModel(ISuccess state)
        {
            this.state = state;
        }

        public int StepNumber => 11;

        /// <summary>
        /// This and each property below follow one pattern: store the value in the shared state,
        /// notify the binding, then re-query the buttons.
        /// </summary>
        public bool AdminUI
        {
            get => state.AdminUI;
            set
            {
                state.AdminUI = value;
                OnPropertyChanged(nameof(AdminUI));
                RaiseEvaluateCommands();
            }
        }

        public bool Identity
        {
            get => state.Identity;
            set
            {
                state.Identity = value;
                OnPropertyChanged(nameof(Identity));
                RaiseEvaluateCommands();
            }
        }

        public bool IdentityServer
        {
            get => state.IdentityServer;
            set
            {
                state.IdentityServer = value;
                OnPropertyChanged(nameof(IdentityServer));
                RaiseEvaluateCommands();
            }
        }

        /// <summary>
        /// This flag and the next one are stored alongside the component choices;
        /// CanExecuteRunMigrations does not read either of them.
        /// </summary>
        public bool InsertIdentityMigrationHistory
        {
            get => state.InsertIdentityMigrationHistory;
            set
            {
                state.InsertIdentityMigrationHistory = value;
                OnPropertyChanged(nameof(InsertIdentityMigrationHistory));
                RaiseEvaluateCommands();
            }
        }

        public bool InsertIdentityServerMigrationHistory
        {
            get => state.InsertIdentityServerMigrationHistory;
            set
            {
                state.InsertIdentityServerMigrationHistory = value;
                OnPropertyChanged(nameof(InsertIdentityServerMigrationHistory));
                RaiseEvaluateCommands();
            }
        }
        public bool Auditing
        {
            get => state.Auditing;
            set
            {
                state.Auditing = value;
                OnPropertyChanged(nameof(Auditing));
                RaiseEvaluateCommands();
            }
        }

        public string IdentityConnectionString
        {
            get => state.IdentityConnectionString;
            set
            {
                state.IdentityConnectionString = value;
                OnPropertyChanged(nameof(IdentityConnectionString));
                // Connection string edits are the ones that can flip Run, because
                // CanExecuteRunMigrations reads exactly these three values.
                RaiseEvaluateCommands();
            }
        }

        public string IdentityServerConnectionString
        {
            get => state.IdentityServerConnectionString;
            set
            {
                state.IdentityServerConnectionString = value;
                OnPropertyChanged(nameof(IdentityServerConnectionString));
                RaiseEvaluateCommands();
            }
        }

        public string AuditingConnectionString
        {
            get => state.AuditingConnectionString;
            set
            {
                state.AuditingConnectionString = value;
                OnPropertyChanged(nameof(AuditingConnectionString));
                RaiseEvaluateCommands();
            }
        }

        public override bool CanExecuteSkipMigrations()
        {
            return true;
        }

        public override bool CanExecuteRunMigrations()
        {
            // Only null or empty counts as missing, so whitespace passes. Example: Identity and
            // IdentityServer set but Auditing empty gives false, even when the Auditing flag is
            // off.
            return !string.IsNullOrEmpty(IdentityConnectionString) && !string.IsNullOrEmpty(IdentityServerConnectionString) && !string.IsNullOrEmpty(AuditingConnectionString);
        }

        public bool InModifyMode { get; set; }
    }
}
