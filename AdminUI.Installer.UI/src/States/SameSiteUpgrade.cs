/*
 * Upgrade step that copies the existing installation's settings into the shared shell settings and
 * then hands over to the system requirements check. ReadExistingSettings takes the UI site name,
 * install location and admin API site name from the registry, then lets the web config reader fill
 * in further values. Unlike Upgrade, it also restores the API website name. Cancel quits the shell
 * with true.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.SameSiteUpgrade;
using System;

namespace AdminUI.Installer.UI.States
{
    public class SameSiteUpgrade : StepState, ISameSiteUpgrade
    {
        private readonly IShellService shellService;
        private readonly IRegistryManager registryManager;
        private readonly IWebConfigReader webConfigReader;
        private readonly SameSiteUpgradeViewModel viewModel;
        private readonly Bundle bundle;

        public SameSiteUpgrade(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IRegistryManager registryManager, IWebConfigReader webConfigReader, Bundle bundle)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            this.webConfigReader = webConfigReader ?? throw new ArgumentNullException(nameof(webConfigReader));
            viewModel = new SameSiteUpgradeViewModel(this);
        }

        public override StateViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// Quits with true, as Downgrade.Exit and Upgrade.Cancel do.
        /// </summary>
        public override void Cancel()
        {
            shellService.Quit(true);
        }

        /// <summary>
        /// Nothing is installed here; this only advances the wizard to the requirements check.
        /// </summary>
        public override void Install()
        {
            SetNextState<ICheckSystemRequirements>();
        }

        /// <summary>
        /// Later steps see the previous site names and location only if this has run. UIWebsiteName
        /// and PreviousUIWebsiteName both start from the same registry value.
        /// </summary>
        public void ReadExistingSettings()
        {
            var uiSiteName = registryManager.ReadAdminUISiteName();
            var installLocation = registryManager.ReadAdminUIProgramLocation();
            var apiName = registryManager.ReadAdminApiSiteName();

            shellService.Settings.InstallLocation = installLocation;
            shellService.Settings.AdminUiSettings.UIWebsiteName = uiSiteName;
            shellService.Settings.AdminUiSettings.PreviousUIWebsiteName = uiSiteName;
            shellService.Settings.AdminUiSettings.APIWebsiteName = apiName;
            // Runs last because it needs the install location read above. Any settings it fills
            // overwrite values already in place.
            webConfigReader.ReadValuesIntoSettings(installLocation, shellService.Settings);
        }

        public string InstalledVersion => bundle.InstalledVersion.ToString();
        public string UpgradeVersion => bundle.BundledVersion.ToString();
    }
}
