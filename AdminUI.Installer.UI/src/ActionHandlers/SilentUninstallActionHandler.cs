using System;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AdminUI.Installer.UI.ActionHandlers
{
    /// <summary>
    /// Removes every package without showing a window, for an uninstall started with no UI.
    /// </summary>
    public class SilentUninstallActionHandler
    {
        private readonly IShellService shellService;
        private readonly Bundle bundle;
        private readonly IPackageReader packageReader;
        private readonly IRegistryManager registryManager;

        public SilentUninstallActionHandler(IShellService shellService, Bundle bundle, IPackageReader packageReader, IRegistryManager registryManager)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.packageReader = packageReader ?? throw new ArgumentNullException(nameof(packageReader));
            this.registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
        }

        /// <summary>
        /// Detects, marks every package Absent, then plans and applies the uninstall; the site
        /// name is read so the removal can find the site.
        /// </summary>
        public async Task Execute()
        {
            bundle.Packages = packageReader.LoadPackages();
            await shellService.Detect().ConfigureAwait(false);

            shellService.Settings.IsUninstall = true;
            shellService.Settings.AdminUiSettings.UIWebsiteName = registryManager.ReadAdminUISiteName();
            bundle.Packages.ForEach(x => x.RequestedState = RequestState.Absent);

            await shellService.Plan(LaunchAction.Uninstall).ConfigureAwait(false);
            await shellService.Apply().ConfigureAwait(false);
        }
    }
}
