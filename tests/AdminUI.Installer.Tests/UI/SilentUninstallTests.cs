extern alias ui;

using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ui::AdminUI.Installer.UI.ActionHandlers;
using ui::AdminUI.Installer.UI.Services;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class SilentUninstallTests
    {
        [Fact]
        public async Task SilentUninstall_RemovesEveryPackage()
        {
            var harness = new InstallerHarness();
            harness.Registry.Values[RegistryManager.UISiteName] = "AdminUI Site";
            harness.PackageReader.Packages.Add(InstallerHarness.Package("AdminUI_Installer", "AdminUI", PackageState.Present));
            harness.PackageReader.Packages.Add(InstallerHarness.Package("Sample_IdentityServer_Installer", "IdentityServer Sample", PackageState.Absent));
            harness.Container.Register<SilentUninstallActionHandler>();

            await harness.Container.GetInstance<SilentUninstallActionHandler>().Execute();

            // One uninstall plan and one apply, covering every package.
            Assert.Equal(LaunchAction.Uninstall, Assert.Single(harness.Shell.Planned));
            Assert.Equal(1, harness.Shell.Applied);
            // Every package is requested absent, including one already detected as absent.
            Assert.All(harness.Bundle.Packages, p => Assert.Equal(RequestState.Absent, p.RequestedState));
            // The site name comes from the registry, so the uninstall targets the installed site.
            Assert.Equal((true, "AdminUI Site"), (harness.Settings.IsUninstall, harness.Settings.AdminUiSettings.UIWebsiteName));
        }
    }
}
