/*
 * Upgrade step that loads the existing installation's settings and then moves to the system
 * requirements check. ReadExistingSettings takes the UI site name and install location from the
 * registry, then reads web config values from that location into the shared settings. Unlike
 * SameSiteUpgrade, it leaves the API website name unchanged. Cancel quits the shell with true.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Upgrade;
using System;

namespace AdminUI.Installer.UI.States
{
    public class Upgrade : State, IUpgrade
    {
        private readonly IShellService shellService;
        private readonly IRegistryManager registryManager;
        private readonly IWebConfigReader webConfigReader;
        private readonly Bundle bundle;
        private UpgradeViewModel viewModel;

        public Upgrade(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IRegistryManager registryManager, IWebConfigReader webConfigReader, Bundle bundle)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            this.webConfigReader = webConfigReader ?? throw new ArgumentNullException(nameof(webConfigReader));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            viewModel = new UpgradeViewModel(this);
        }

        public override StateViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// The install location must be stored first, because the web config reader is given it.
        /// Both the current and previous UI site names start from the same registry value.
        /// </summary>
        public void ReadExistingSettings()
        {
            var uiSiteName = registryManager.ReadAdminUISiteName();
            var installLocation = registryManager.ReadAdminUIProgramLocation();

            shellService.Settings.InstallLocation = installLocation;
            shellService.Settings.AdminUiSettings.UIWebsiteName = uiSiteName;
            shellService.Settings.AdminUiSettings.PreviousUIWebsiteName = uiSiteName;
            webConfigReader.ReadValuesIntoSettings(installLocation, shellService.Settings);
        }

        /// <summary>
        /// Both versions are exposed as strings for display by the view model.
        /// </summary>
        public string InstalledVersion => bundle.InstalledVersion.ToString();
        public string UpgradeVersion => bundle.BundledVersion.ToString();

        public override void Install()
        {
            SetNextState<ICheckSystemRequirements>();
        }

        public override void Cancel()
        {
            shellService.Quit(true);
        }
    }
}
