/*
 * Database step of the wizard. It edits the provider, the identity server and identity connection
 * strings and the IdentityServer4 target flag directly in the shared shell settings. Connection
 * tests run through ObservableAction objects, which the two factory methods make and
 * StartTestConnectionStringTask starts. Next fills in defaults before validating, and it moves to
 * the IIS setup step only when the result is valid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Config;

namespace AdminUI.Installer.UI.States
{
    public class Config : StepState, IConfig
    {
        public const string IdentityTitle = "Identity";
        public const string IdentityServerTitle = "Identity Server";

        /// <summary>
        /// A new list is built on each read; Valid matches DataProvider against it exactly, so the
        /// casing must match.
        /// </summary>
        public ReadOnlyCollection<string> DatabaseProviders => new ReadOnlyCollection<string>(new List<string> { "SqlServer", "MySql", "PostgreSql" });

        private ConfigViewModel viewModel;
        private readonly IShellService shellService;
        private readonly ITestConnectionStringRunner testConnectionStringRunner;

        public Config(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, ITestConnectionStringRunner testConnectionStringRunner)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            
            this.testConnectionStringRunner = testConnectionStringRunner ?? throw new ArgumentNullException(nameof(testConnectionStringRunner));

            viewModel = new ConfigViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        public string DataProvider { get => shellService.Settings.DbProvider; set => shellService.Settings.DbProvider = value; }
        public string IdentityServerConnection { get => shellService.Settings.IdentityServerConnectionString; set => shellService.Settings.IdentityServerConnectionString = value; }
        public string IdentityConnection { get => shellService.Settings.IdentityConnectionString; set => shellService.Settings.IdentityConnectionString = value; }
        public bool TargetIdentityServer4 { get => shellService.Settings.AdminUiSettings.TargetIdentityServer4; set => shellService.Settings.AdminUiSettings.TargetIdentityServer4 = value; }

        public bool HideVersionSelect => shellService.Settings.InstallSample;

        public bool Valid()
        {
            // Needs a known provider and an identity server connection string that is not null,
            // empty or whitespace; the identity connection string is not checked here.
            return DatabaseProviders.Contains(DataProvider) && !string.IsNullOrEmpty(IdentityServerConnection) && !string.IsNullOrWhiteSpace(IdentityServerConnection);
        }


        public ObservableAction TestConnectionStringTask { get; set; }

        /// <summary>
        /// Awaits whatever action is currently assigned to TestConnectionStringTask; the Create
        /// methods only build actions and do not assign them.
        /// </summary>
        public async Task StartTestConnectionStringTask()
        {
            await TestConnectionStringTask.Start();
        }

        public ObservableAction CreateIdentityServerObservable()
        {
            return new ObservableAction(() => testConnectionStringRunner.RunIdentityServerTest(), IdentityServerTitle);
        }

        public ObservableAction CreateIdentityObservable()
        {
            return new ObservableAction(() => testConnectionStringRunner.RunIdentityTest(), IdentityTitle);
        }

        public override void Next()
        {
            // An empty identity connection string is copied from the identity server string, and
            // this happens before validation, so the copy persists even when Next stays on this
            // step.
            if (string.IsNullOrEmpty(IdentityConnection))
                IdentityConnection = IdentityServerConnection;

            // When the sample is installed the version choice is hidden, so the IdentityServer4
            // target is forced off.
            if (HideVersionSelect)
                TargetIdentityServer4 = false;

            if (Valid())
            SetNextState<IIISSetup>();
        }
    }
}
