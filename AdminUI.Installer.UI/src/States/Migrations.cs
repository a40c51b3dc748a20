/*
 * Runs the database migrations the user chose and reports the result to the completion screen.
 * StartMigrations rebuilds Tasks from four flags in the shared AdminUI settings, always in the
 * order Identity, Identity Server, AdminUI, Audit. It awaits each task before starting the next.
 * Next then resolves IComplete, records whether every task ended in the Complete state, and pushes
 * that instance.
 */
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Migrations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    public class Migrations : StepState, IMigrations
    {
        private readonly IWizardNavigation wizardNavigation;
        private readonly IShellService shellService;
        private readonly IAdminUIMigrationRunner runner;
        private readonly IStateFactory stateFactory;
        private MigrationsViewModel viewModel;

        /// <summary>
        /// Holds one ObservableAction per selected migration. StartMigrations clears and refills
        /// it, so a rerun does not keep earlier entries.
        /// </summary>
        public ObservableCollection<ObservableAction> Tasks { get; } = new ObservableCollection<ObservableAction>();
        public ObservableCollection<ObservableAction> ConnectionStringTasks { get; } = new ObservableCollection<ObservableAction>();



        public Migrations(IWizardNavigation wizardNavigation, IShellService shellService, IAdminUIMigrationRunner runner, IStateFactory stateFactory) : base(wizardNavigation, shellService, stateFactory)
        {
            this.wizardNavigation = wizardNavigation ?? throw new ArgumentNullException(nameof(wizardNavigation));
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.runner = runner ?? throw new ArgumentNullException(nameof(runner));
            this.stateFactory = stateFactory ?? throw new ArgumentNullException(nameof(stateFactory));

            viewModel = new MigrationsViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public async Task StartMigrations()
        {
            Tasks.Clear();

            // With all four flags false, no task is added and the awaited loop does nothing.
            if (MigrateIdentity)
            {
                Tasks.Add(new ObservableAction(runner.RunIdentityMigration, IdentityTitle));
            }

            if (MigrateIdentityServer)
            {
                Tasks.Add(new ObservableAction(runner.RunIdentityServerMigrations, IdentityServerTitle));
            }

            if (MigrateAdminUI)
            {
                Tasks.Add(new ObservableAction(runner.RunAdminUIMigration, AdminUITitle));
            }

            if (MigrateAuditing)
            {
                Tasks.Add(new ObservableAction(runner.RunAuditMigration, AuditTitle));
            }

            await StartObservableMigrations(Tasks);
        }



        /// <summary>
        /// Reads the same InstallSample flag that Installing used to choose this step over
        /// ISuccess.
        /// </summary>
        public bool InstallingIDSSample()
        {
            return shellService.Settings.InstallSample;
        }

        public override void Next()
        {
            // Resolves the IComplete instance here, rather than through SetNextState, so that
            // MigrationsSuccessful is set on the same object that is then pushed.
            IComplete complete = stateFactory.GetState<IComplete>();

            // All returns true for an empty collection, so a run with no migrations selected
            // counts as successful. A single task in any state other than Complete makes the
            // result false.
            complete.MigrationsSuccessful = Tasks.All(x => x.State == ActionState.Complete);

            wizardNavigation.NextState(complete);
        }

        private bool MigrateIdentity => shellService.Settings.AdminUiSettings.MigrateIdentity;
        private bool MigrateIdentityServer => shellService.Settings.AdminUiSettings.MigrateIdentityServer;
        private bool MigrateAdminUI => shellService.Settings.AdminUiSettings.MigrateAdminUI;
        private bool MigrateAuditing => shellService.Settings.AdminUiSettings.MigrateAuditing;
        private string IdentityConnection => shellService.Settings.IdentityConnectionString;
        private string IdentityServerConnection => shellService.Settings.IdentityServerConnectionString;
        private string AuditConnection => shellService.Settings.AdminUiSettings.AuditConnectionString;


        public const string IdentityTitle = "Identity";
        public const string IdentityServerTitle = "Identity Server";
        public const string AdminUITitle = "AdminUI";
        public const string AuditTitle = "Audit";

        /// <summary>
        /// Strictly sequential: each action's Start is awaited, so a migration never begins before
        /// the previous one ends.
        /// </summary>
        private async Task StartObservableMigrations(ObservableCollection<ObservableAction> collection)
        {
            foreach (var action in collection)
            {
                await action.Start();
            }
        }
    }
}
