extern alias ui;

using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json.Linq;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using ui::AdminUI.Installer.UI.Views.Uninstall;
using Xunit;
using IModifyComplete = ui::AdminUI.Installer.UI.Tests.States.IModifyComplete;

namespace AdminUI.Installer.Tests.UI
{
    public class ExistingInstallTests
    {
        private const string Root = @"C:\Apps\AdminUI";

        /// <summary>
        /// Values are inserted unescaped into attributes, so they must not contain quotes, '&amp;'
        /// or '&lt;'.
        /// </summary>
        private static string WebConfig(params (string Name, string Value)[] variables)
        {
            var elements = string.Join(string.Empty, Array.ConvertAll(variables, v => $"<environmentVariable name=\"{v.Name}\" value=\"{v.Value}\" />"));
            // The logging attributes are fixed: stdout logging off and the file "D:\logs\", which
            // every test here expects back.
            return "<configuration><system.webServer><aspNetCore stdoutLogEnabled=\"false\" stdoutLogFile=\"D:\\logs\\\">"
                + $"<environmentVariables>{elements}</environmentVariables></aspNetCore></system.webServer></configuration>";
        }

        /// <summary>
        /// Registry entries and a major upgrade as Burn would report them. The installed version
        /// decides which upgrade step reads the files.
        /// </summary>
        private static InstallerHarness ExistingInstall(Version installed)
        {
            var harness = new InstallerHarness();
            harness.Registry.Values[RegistryManager.ProgramLocation] = Root;
            harness.Registry.Values[RegistryManager.UISiteName] = "AdminUI Site";
            harness.Registry.Values[RegistryManager.ApiSiteName] = "AdminUI Api Site";
            harness.Bundle.RequestedOperation = RelatedOperation.MajorUpgrade;
            harness.Bundle.InstalledVersion = installed;
            harness.Bundle.BundledVersion = new Version(7, 0);
            return harness;
        }

        [Theory]
        [InlineData("Upgrade")]
        [InlineData("Modify")]
        public void UpgradeAndModify_ReadTheInstalledAppSettings(string entry)
        {
            // 6.5 keeps one Web.config and appsettings.json at the root, not the Api and Ui
            // folders.
            var harness = ExistingInstall(new Version(6, 5));
            harness.ExistingInstall.Add(Root + @"\Web.config", WebConfig());
            harness.ExistingInstall.Add(Root + @"\appsettings.json",
                "{\"IdentityConnectionString\":\"id-cs\",\"IdentityServerConnectionString\":\"is-cs\",\"AuditRecordsConnectionString\":\"audit-cs\","
                + "\"DbProvider\":\"MySql\",\"LicenseKey\":\"key\",\"UiUrl\":\"https://admin.local:5443\",\"AuthorityUrl\":\"https://auth.local:5003\"}");

            if (entry == "Upgrade")
            {
                harness.GoTo<IUpgrade>();
                // Loaded is what reads the existing install into the settings.
                harness.Wizard.CurrentStateViewModel.Loaded();
                Assert.Equal(Root, harness.Settings.InstallLocation);
                Assert.Equal("AdminUI Site", harness.Settings.AdminUiSettings.PreviousUIWebsiteName);
            }
            else
            {
                harness.Shell.Action = LaunchAction.Modify;
                harness.GoTo<IModifyInstall>();
                // The runner answers every migration with empty output, and the wizard still ends
                // on Success.
                harness.Wizard.ViewModel.RunMigrations.Execute(null);
                Assert.IsAssignableFrom<ISuccess>(harness.Wizard.CurrentState);
                Assert.True(harness.Wizard.ModifyMode);
            }

            var settings = harness.Settings;
            // No operational key is given, so the operational string must equal the IdentityServer
            // one.
            Assert.Equal(("id-cs", "is-cs", "is-cs", "audit-cs"), (settings.IdentityConnectionString, settings.IdentityServerConnectionString, settings.OperationalConnectionString, settings.AdminUiSettings.AuditConnectionString));
            Assert.Equal(("MySql", "key"), (settings.DbProvider, settings.AdminUiSettings.LicenseKey));
            Assert.Equal(("https", "admin.local", 5443), (settings.AdminUiSettings.UIScheme, settings.AdminUiSettings.UIHostname, settings.AdminUiSettings.UIPort));
            Assert.Equal(("https", "auth.local", 5003), (settings.AuthoritySettings.Scheme, settings.AuthoritySettings.Hostname, settings.AuthoritySettings.Port));
            Assert.Equal((false, @"D:\logs\"), (settings.AdminUiSettings.LogsEnabled, settings.AdminUiSettings.LogLocation));
            // The root layout needs no same-site IIS processing.
            Assert.False(settings.RequiresSameSiteIISProcessing);
        }

        [Fact]
        public void SameSiteUpgrade_ReadsTheSeparateApiAndUiConfigs()
        {
            var harness = ExistingInstall(new Version(6, 2));
            // 6.2 keeps separate Api and Ui folders, each with its own Web.config.
            harness.ExistingInstall.Add(Root + @"\Api\Web.config", WebConfig(("DbProvider", "PostgreSql"), ("IdentityConnectionString", "id-cs"), ("IdentityServerConnectionString", "is-cs"), ("AuthorityUrl", "https://auth.local:5003")));
            harness.ExistingInstall.Add(Root + @"\Ui\Web.config", WebConfig(("UiUrl", "http://admin.local:8080"), ("AdminUIClientId", "old_ui")));

            harness.GoTo<ISameSiteUpgrade>();
            harness.Wizard.CurrentStateViewModel.Loaded();

            var settings = harness.Settings;
            Assert.True(settings.RequiresSameSiteIISProcessing);
            // Site names come from the registry, not from the config files.
            Assert.Equal(("AdminUI Site", "AdminUI Api Site"), (settings.AdminUiSettings.UIWebsiteName, settings.AdminUiSettings.APIWebsiteName));
            Assert.Equal(("PostgreSql", "id-cs", "is-cs"), (settings.DbProvider, settings.IdentityConnectionString, settings.IdentityServerConnectionString));
            Assert.Equal(("http", "admin.local", 8080), (settings.AdminUiSettings.UIScheme, settings.AdminUiSettings.UIHostname, settings.AdminUiSettings.UIPort));
            Assert.Equal(("auth.local", "old_ui"), (settings.AuthoritySettings.Hostname, settings.AdminUiSettings.UIAdminUIClientId));
        }

        [Fact]
        public void SameSiteUpgrade_KeepsTheExistingLoggingAndAllowedHostsAndLogsNoSecretValue()
        {
            var harness = ExistingInstall(new Version(6, 2));
            harness.ExistingInstall.Add(Root + @"\Api\Web.config", WebConfig(("IdentityConnectionString", "Server=db;Password=db-secret"), ("ClientSecret", "webhook-secret")));
            harness.ExistingInstall.Add(Root + @"\Ui\Web.config", WebConfig(("AdminUIClientSecret", "ui-secret")));
            // Logging and AllowedHosts from the Ui appsettings.json must survive into the written
            // JSON.
            harness.ExistingInstall.Add(Root + @"\Ui\appsettings.json", "{\"Logging\":{\"LogLevel\":{\"Default\":\"Debug\"}},\"AllowedHosts\":\"admin.local\"}");

            harness.GoTo<ISameSiteUpgrade>();
            harness.Wizard.CurrentStateViewModel.Loaded();

            var written = JObject.Parse(harness.Settings.AdminUiSettings.UiAppSettingsJson);
            Assert.Equal(("Debug", "admin.local"), ((string)written["Logging"]["LogLevel"]["Default"], (string)written["AllowedHosts"]));
            Assert.Equal("ui-secret", harness.Settings.AdminUiSettings.UIAdminUISecret);
            // Every secret value here ends in "-secret", so one substring check covers all three.
            Assert.DoesNotContain(harness.Shell.Logs, line => line.Contains("-secret"));
        }

        [Fact]
        public async Task Modify_RemovesTheMarkedPackagesThroughBurn()
        {
            // Marking both packages removes the whole bundle (Uninstall); marking only the sample
            // keeps it (Modify).
            foreach (var (marked, action) in new[] { (new[] { "AdminUI_Installer", Installing.SamplePackageId }, LaunchAction.Uninstall), (new[] { Installing.SamplePackageId }, LaunchAction.Modify) })
            {
                (ShellService Shell, BurnEngineDouble Engine) burn = default;
                // The factory runs inside the harness constructor, so burn is filled in before the
                // next line.
                var harness = new InstallerHarness(bundle => (burn = BurnEngineDouble.Create(bundle)).Shell);
                var engine = burn.Engine;
                harness.Bundle.Packages = new[]
                {
                    InstallerHarness.Package("AdminUI_Installer", "AdminUI", PackageState.Present),
                    InstallerHarness.Package(Installing.SamplePackageId, "IdentityServer Sample", PackageState.Present),
                }.ToList();
                // Burn's detected states mirror the bundle's packages.
                harness.Bundle.Packages.ForEach(package => engine.DetectedPackages[package.Id] = package.CurrentState);
                harness.Registry.Values[RegistryManager.UISiteName] = "AdminUI Site";
                // Burn takes a null variable as unset, but Mono's string marshalling throws on null.
                var settings = harness.Settings;
                settings.IdentityConnectionString = settings.IdentityServerConnectionString = string.Empty;
                settings.AdminUiSettings.PreviousUIWebsiteName = settings.AdminUiSettings.UiAppSettingsJson = settings.AdminUiSettings.UiAppSettingsJsonLocation = string.Empty;

                var modify = harness.GoTo<IModifyInstall>();
                harness.Wizard.CurrentStateViewModel.Loaded();
                foreach (var package in modify.Packages)
                {
                    package.Uninstall = marked.Contains(package.Id);
                }

                harness.Wizard.ViewModel.Modify.Execute(null);
                var uninstall = Assert.IsAssignableFrom<IUninstall>(harness.Wizard.CurrentState);
                await uninstall.ModifyInstall();

                Assert.Equal(action, Assert.Single(engine.Plans));
                // The AdminUI package is planned Absent only when marked; otherwise it stays at
                // None.
                Assert.Equal(marked.Length == 2 ? RequestState.Absent : RequestState.None, engine.PlannedPackages["AdminUI_Installer"]);
                Assert.Equal(RequestState.Absent, engine.PlannedPackages[Installing.SamplePackageId]);
                // 100 comes from the engine's OnProgress(100, 100) during apply.
                Assert.Equal(100, Assert.IsType<UninstallViewModel>(uninstall.ViewModel).Progress);
                Assert.IsAssignableFrom<IModifyComplete>(harness.Wizard.CurrentState);
            }
        }
    }
}
