/*
 * Binds the auditing step's fields to the shared IAuditing state and drives the enabled state of
 * the test-connection button. Each setter writes straight through to IAuditing, raises its own
 * change notification and asks the commands to re-evaluate. The test button's flag is recalculated
 * from two sources: this view model's own PropertyChanged when AuditConnection changes, and the
 * test task's PropertyChanged when its State changes.
 */
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AdminUI.Installer.UI.Views.Auditing
{
    public class AuditingViewModel : StepStateViewModel, Buttons.IButtonsNextBackCancel, IStepInformation
    {
        private readonly IAuditing auditing;
        /// <summary>
        /// Starts false, so the test button stays disabled until the first recalculation.
        /// </summary>
        private bool canClickTestAuditConnectionString = false;

        public RelayCommand TestAuditConnectionString { get; }

        public AuditingViewModel(IAuditing auditing)
        {
            this.auditing = auditing ?? throw new ArgumentNullException(nameof(auditing));

            // Starting the test is handed entirely to IAuditing; the button's enabled state
            // follows the task's State notifications, not this command.
            TestAuditConnectionString = new RelayCommand(async () => await RunTestConnectionStringTask());
            // Listening to its own notifications lets the AuditConnection setter reach the button
            // recalculation without calling it directly.
            PropertyChanged += AuditingViewModel_PropertyChanged;
            // Subscribes to the task object returned at construction; each State change, such as
            // to Running and back, re-runs the recalculation.
            ConnectionStringTask.PropertyChanged += OnTestConnectionStringStateChanged;
        }

        /// <summary>
        /// A new collection is built from the AuditCultures values on every read, so edits to the
        /// returned list never reach IAuditing.
        /// </summary>
        public ObservableCollection<string> Cultures =>
            new ObservableCollection<string>(auditing.AuditCultures.Select(x => x.Value));

        public int StepNumber => 7;

        public ObservableAction ConnectionStringTask => auditing.TestConnectionStringTask;

        protected void OnTestConnectionStringStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the task are ignored; only State affects the button.
            if (e.PropertyName == nameof(ConnectionStringTask.State))
            {
                SetTestConnectionStringButtonCanClickStatus();
                RaiseEvaluateCommands();
            }
        }

        public bool CanClickTestAuditConnectionString
        {
            get => canClickTestAuditConnectionString;
            set
            {
                canClickTestAuditConnectionString = value;
                OnPropertyChanged(nameof(CanClickTestAuditConnectionString));
                RaiseEvaluateCommands();
            }
        }

        private async Task RunTestConnectionStringTask()
        {
            await auditing.StartTestAuditConnectionStringTask();
        }

        /// <summary>
        /// For example, a connection string of "   " gives false, and a non-blank string gives
        /// false while the task is Running. With a null task, State compares as null, which is not
        /// Running, so a non-blank string gives true.
        /// </summary>
        public void SetTestConnectionStringButtonCanClickStatus()
        {            
            CanClickTestAuditConnectionString =
                !String.IsNullOrWhiteSpace(AuditConnection) &&
                ConnectionStringTask?.State != ActionState.Running;
        }

        public bool EnableAudit
        {
            get => auditing.EnableAudit;
            set
            {
                auditing.EnableAudit = value;
                OnPropertyChanged(nameof(EnableAudit));
                RaiseEvaluateCommands();
            }
        }

        public string AuditConnection
        {
            get => auditing.AuditConnection;
            set
            {
                auditing.AuditConnection = value;
                OnPropertyChanged(nameof(AuditConnection));
                RaiseEvaluateCommands();
            }
        }

        public string Culture
        {
            get => auditing.Culture;
            set
            {
                auditing.Culture = value;
                OnPropertyChanged(nameof(Culture));
                RaiseEvaluateCommands();
            }
        }

        /// <summary>
        /// AuditConnection is the only property that feeds the button's enabled state.
        /// </summary>
        private void AuditingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AuditConnection))
            {
                SetTestConnectionStringButtonCanClickStatus();
            }
        }

        /// <summary>
        /// Next depends only on auditing.Valid(); CanClickTestAuditConnectionString and the test
        /// result play no part here.
        /// </summary>
        public override bool CanExecuteNext()
        {
            return auditing.Valid();
        }
    }
}
