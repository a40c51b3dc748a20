/*
 * Screen where the user picks which migrations to run and edits the connection strings. It is
 * reached from Installing when the sample is not installed and from ModifyInstall's RunMigrations.
 * Every property reads and writes the shared installation settings directly, so the choices made
 * here are the flags Migrations reads when it builds its task list. RunMigrations goes on to
 * IMigrations; SkipMigrations goes straight to IComplete.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Success;
using System;

namespace AdminUI.Installer.UI.States
{
    public class Success : State, ISuccess
    {
        private readonly IShellService shellService;
        private SuccessViewModel viewModel;

        public Success(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new SuccessViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public bool InsertIdentityMigrationHistory
        {
            get => Settings.AdminUiSettings.InsertIdentityMigrationHistory;
            set => Settings.AdminUiSettings.InsertIdentityMigrationHistory = value;
        }

        public bool InsertIdentityServerMigrationHistory
        {
            get => Settings.AdminUiSettings.InsertIdentityServerMigrationHistory;
            set => Settings.AdminUiSettings.InsertIdentityServerMigrationHistory = value;
        }

        /// <summary>
        /// AdminUI, Identity, IdentityServer and Auditing map to the Migrate flags. Each flag adds
        /// one task in Migrations.StartMigrations.
        /// </summary>
        public bool AdminUI
        {
            get => Settings.AdminUiSettings.MigrateAdminUI;
            set => Settings.AdminUiSettings.MigrateAdminUI = value;
        }

        public bool Identity
        {
            get => Settings.AdminUiSettings.MigrateIdentity;
            set => Settings.AdminUiSettings.MigrateIdentity = value;
        }

        public bool IdentityServer
        {
            get => Settings.AdminUiSettings.MigrateIdentityServer;
            set => Settings.AdminUiSettings.MigrateIdentityServer = value;
        }

        public bool Auditing
        {
            get => Settings.AdminUiSettings.MigrateAuditing;
            set => Settings.AdminUiSettings.MigrateAuditing = value;
        }

        /// <summary>
        /// The connection strings are split between Settings and AdminUiSettings. The audit one is
        /// the AdminUiSettings value that Migrations also reads.
        /// </summary>
        public string IdentityConnectionString
        {
            get => Settings.IdentityConnectionString;
            set => Settings.IdentityConnectionString = value;
        }

        public string IdentityServerConnectionString
        {
            get => Settings.IdentityServerConnectionString;
            set => Settings.IdentityServerConnectionString = value;
        }

        public string AuditingConnectionString
        {
            get => Settings.AdminUiSettings.AuditConnectionString;
            set => Settings.AdminUiSettings.AuditConnectionString = value;
        }

        /// <summary>
        /// This is the single access point to shellService.Settings. Nothing is cached, so each get
        /// reflects edits made by other states.
        /// </summary>
        private Models.InstallationSettings Settings => shellService.Settings;

        public override void RunMigrations()
        {
            this.SetNextState<IMigrations>();
        }

        public override void SkipMigrations()
        {
            // This route does not assign MigrationsSuccessful, which Migrations.Next sets on its
            // own route to IComplete.
            this.SetNextState<IComplete>();
        }
    }
}
