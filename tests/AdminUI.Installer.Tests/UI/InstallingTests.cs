extern alias ui;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json.Linq;
using ui::AdminUI.Installer.UI.Models;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    /// <summary>
    /// Tests for the installing step: how the wizard settings become Burn variables and package
    /// requests, and how plan and apply behave when run more than once.
    /// </summary>
    public class InstallingTests
    {
        [Fact]
        public async Task Installing_TurnsTheSettingsIntoAppSettingsAndBurnVariables()
        {
            BurnEngineDouble engine = null;
            // The factory runs while the harness is built, so engine is already set when the
            // detected packages are filled in below.
            var harness = new InstallerHarness(bundle =>
            {
                var burn = BurnEngineDouble.Create(bundle);
                engine = burn.Engine;
                return burn.Shell;
            });
            harness.Bundle.Packages = new[]
            {
                InstallerHarness.Package("AdminUI_Installer", "AdminUI", PackageState.Absent),
                InstallerHarness.Package(Installing.SamplePackageId, "IdentityServer Sample", PackageState.Absent),
            }.ToList();
            engine.DetectedPackages["AdminUI_Installer"] = PackageState.Absent;
            engine.DetectedPackages[Installing.SamplePackageId] = PackageState.Absent;
            var settings = harness.Settings;
            settings.InstallSample = false;
            settings.InstallLocation = @"C:\Apps";
            settings.DbProvider = DatabaseConstants.PostgreSql;
            settings.IdentityServerConnectionString = "Host=db;Database=is";
            settings.IdentityConnectionString = "Host=db;Database=identity";
            settings.AdminUiSettings.LicenseKey = "key";
            settings.AuthoritySettings.Scheme = "https";
            settings.AuthoritySettings.Hostname = "auth.local";
            settings.AuthoritySettings.Port = 5003;
            settings.CertificateSettings.InstallationType = CertificateInstallationType.CertificateGenerated;
            // Burn takes a null variable as unset, but Mono's string marshalling throws on null.
            settings.AdminUiSettings.PreviousUIWebsiteName = string.Empty;

            await harness.GoTo<IInstalling>().Plan();

            // Exactly one plan is made, and it is an install.
            Assert.Equal(LaunchAction.Install, Assert.Single(engine.Plans));
            Assert.Equal(RequestState.Present, engine.PlannedPackages["AdminUI_Installer"]);
            // A sample left unselected is not requested at all, rather than requested as absent.
            Assert.Equal(RequestState.None, engine.PlannedPackages[Installing.SamplePackageId]);
            // "\AdminUI" is appended to the chosen location: C:\Apps becomes C:\Apps\AdminUI.
            Assert.Equal(@"C:\Apps\AdminUI", engine.Variables["ADMINUI_INSTALL_LOCATION"]);
            Assert.Equal(@"C:\Apps\AdminUI\appsettings.json", engine.Variables["UI_APPSETTINGS_LOCATION"]);
            Assert.Equal("https://localhost:5001", engine.Variables["ADMINUI_UI_URL"]);
            Assert.Equal(5001L, engine.Variables["ADMINUI_UI_PORT"]);
            Assert.Equal("https://auth.local:5003", engine.Variables["ADMINUI_AUTHORITY_URL"]);
            Assert.Equal("yes", engine.Variables["SECURE_SITE"]);
            // The flag is passed as the text of a bool, "False", not as "no" or 0.
            Assert.Equal("False", engine.Variables["INSTALLING_SAMPLE_IDENTITYSERVER"]);
            Assert.Equal("PostgreSql", engine.Variables["SAMPLE_DB_PROVIDER"]);

            // The UI settings reach Burn as one JSON string, which is parsed back here to check
            // its fields.
            var appSettings = JObject.Parse((string)engine.Variables["UI_APPSETTINGS_JSONSTRING"]);
            Assert.Equal("Host=db;Database=is", (string)appSettings["IdentityServerConnectionString"]);
            Assert.Equal("Host=db;Database=identity", (string)appSettings["IdentityConnectionString"]);
            Assert.Equal("PostgreSql", (string)appSettings["DbProvider"]);
            Assert.Equal("key", (string)appSettings["LicenseKey"]);
            Assert.Equal("https://auth.local:5003", (string)appSettings["AuthorityUrl"]);
            // A successful plan moves the wizard on to the success state.
            Assert.IsAssignableFrom<ISuccess>(harness.Wizard.CurrentState);
        }

        [Fact]
        public async Task PlanAndApply_RunAgainOnTheSameCommandAndThroughTheShell()
        {
            var bundle = new Bundle { Packages = new[] { InstallerHarness.Package("AdminUI_Installer", "AdminUI", PackageState.Absent) }.ToList() };
            var (shell, engine) = BurnEngineDouble.Create(bundle);
            engine.DetectedPackages["AdminUI_Installer"] = PackageState.Absent;
            // Burn takes a null variable as unset, but Mono's string marshalling throws on null.
            var settings = shell.Settings;
            settings.IdentityConnectionString = settings.IdentityServerConnectionString = string.Empty;
            settings.AdminUiSettings.PreviousUIWebsiteName = settings.AdminUiSettings.UiAppSettingsJson = settings.AdminUiSettings.UiAppSettingsJsonLocation = string.Empty;
            var bootstrapper = (BootstrapperApplication)engine.Application;
            var plan = new PlanCommand(bootstrapper, settings, bundle);
            var apply = new ApplyCommand(bootstrapper, bundle);
            var progress = new List<int>();

            // Each command runs twice, so a finished run must not leave the command unable to run
            // again.
            await plan.Execute(LaunchAction.Install);
            await plan.Execute(LaunchAction.Install);
            await apply.Execute((package, percent) => progress.Add(percent));
            await apply.Execute((package, percent) => progress.Add(percent));
            var planAgain = shell.Plan(LaunchAction.Install);
            // The five-second delay turns a call that never completes into a failed assert instead
            // of a hung test.
            Assert.Same(planAgain, await Task.WhenAny(planAgain, Task.Delay(5000)));
            var applyAgain = shell.Apply();
            Assert.Same(applyAgain, await Task.WhenAny(applyAgain, Task.Delay(5000)));

            // Each apply reports its final 100 once, so two applies give exactly two entries.
            Assert.Equal(new[] { 100, 100 }, progress);
        }
    }
}
