/*
 * Performs the actual install. It writes fresh-install settings, marks which bundle packages to
 * install, and then plans and applies an Install through the shell service while passing progress
 * to the view model. The sample IdentityServer choice decides both the package set and the next
 * screen: IMigrations when the sample is chosen, ISuccess when it is not.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Installing;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    public class Installing : StepState, IInstalling
    {
        private readonly IShellService shellService;
        private readonly IAppSettingsService appSettingsService;
        private readonly Bundle bundle;
        private InstallingViewModel viewModel;

        public Installing(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, Bundle bundle, IAppSettingsService appSettingsService) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.appSettingsService = appSettingsService ?? throw new ArgumentNullException(nameof(appSettingsService));

            viewModel = new InstallingViewModel(this);
        }

        public async Task Plan()
        {
            appSettingsService.AssignFreshInstallStateSettingsToAppSettingsJson();

            SetupPackageRequestedStates();

            await shellService.Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install);

            // The progress handler is attached only around the Apply call and detached straight
            // after it, so later shell progress events do not update this screen.
            shellService.ShellProgress += ShellServiceOnInstallProgress;

            await shellService.Apply();

            shellService.ShellProgress -= ShellServiceOnInstallProgress;

            if (InstallingSampleIDS)
            {
                this.SetNextState<IMigrations>();
            }
            else
            {
                this.SetNextState<ISuccess>();
            }
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        private void SetupPackageRequestedStates()
        {
            // Every package starts as Present; only the sample package is then switched to None
            // when it is not wanted.
            bundle.Packages.ForEach(x => x.RequestedState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.Present);

            if (!InstallingSampleIDS)
            {
                var package = bundle.Packages.FirstOrDefault(x => x.Id == SamplePackageId);

                // If no package has the sample Id, nothing is changed, but the log line below is
                // still written.
                if (package != null)
                {
                    package.RequestedState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.None;
                }

                shellService.Log("NOT Installing Sample IdentityServer");
            }
        }

        public const string SamplePackageId = "Sample_IdentityServer_Installer";
        protected virtual void ShellServiceOnInstallProgress(object sender, ProgressEventArgs e)
        {
            viewModel.UpdateProgress(e.Progress, e.PackageName);
        }

        /// <summary>
        /// Read fresh from the shared settings each time; this is the same flag that
        /// InstallSelection sets.
        /// </summary>
        private bool InstallingSampleIDS => shellService.Settings.InstallSample;
    }
}
