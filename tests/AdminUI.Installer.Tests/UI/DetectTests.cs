extern alias ui;

using System;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ui::AdminUI.Installer.UI.Models;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class DetectTests
    {
        [Theory]
        [InlineData(RelatedOperation.None, null, PackageState.Absent, typeof(ICheckSystemRequirements))]
        [InlineData(RelatedOperation.None, "7.0.0.0", PackageState.Present, typeof(IModifyInstall))]
        [InlineData(RelatedOperation.MajorUpgrade, "6.2.0.0", PackageState.Absent, typeof(ISameSiteUpgrade))]
        [InlineData(RelatedOperation.MajorUpgrade, "6.3.0.0", PackageState.Absent, typeof(IUpgrade))]
        [InlineData(RelatedOperation.Downgrade, "8.0.0.0", PackageState.Obsolete, typeof(IDowngrade))]
        public async Task Detect_RoutesByInstalledVersionAndPackageStates(RelatedOperation operation, string installed, PackageState packageState, Type expected)
        {
            BurnEngineDouble engine = null;
            // The harness constructor calls this factory synchronously, so engine is set by the
            // next line.
            var harness = new InstallerHarness(bundle =>
            {
                var burn = BurnEngineDouble.Create(bundle);
                engine = burn.Engine;
                return burn.Shell;
            });
            // The reader lists the package as Unknown, so its detected state comes only from the
            // engine.
            harness.PackageReader.Packages.Add(InstallerHarness.Package("AdminUI_Installer", "AdminUI", PackageState.Unknown));
            // The bundled version is 7.0.0.0. The rows put the same-site and regular upgrade split
            // between installed 6.2 and 6.3.
            engine.Variables["WixBundleVersion"] = Engine.VersionToLong(new Version(7, 0, 0, 0));
            engine.DetectedPackages["AdminUI_Installer"] = packageState;
            if (installed != null)
            {
                engine.RelatedBundle = (new Version(installed), operation);
            }

            harness.Wizard.StartInstall();
            await ((IDetect)harness.Wizard.CurrentState).StartDetect();

            Assert.IsAssignableFrom(expected, harness.Wizard.CurrentState);
            // Only the fresh-install route may set IsFreshInstall.
            Assert.Equal(expected == typeof(ICheckSystemRequirements), harness.Settings.IsFreshInstall);
        }

        [Fact]
        public async Task Detect_QuitsWhenNoRouteMatches()
        {
            var harness = new InstallerHarness();
            // Layout has no route, so the wizard stays on Detect and quits once with confirmation.
            harness.Shell.Action = LaunchAction.Layout;

            harness.Wizard.StartInstall();
            await ((IDetect)harness.Wizard.CurrentState).StartDetect();

            Assert.IsAssignableFrom<IDetect>(harness.Wizard.CurrentState);
            Assert.Equal(new[] { true }, harness.Shell.Quits);
        }

        [Fact]
        public async Task Detect_RunsAgainOnTheSameCommandAndThroughTheShell()
        {
            var bundle = new Bundle();
            var (shell, engine) = BurnEngineDouble.Create(bundle);
            engine.Variables["WixBundleVersion"] = Engine.VersionToLong(new Version(7, 0, 0, 0));
            // Detect runs twice on one command, then once through the shell. The last run must
            // finish within 5 seconds, or WhenAny returns the delay and the assertion fails.
            var command = new DetectCommand((BootstrapperApplication)engine.Application, bundle);

            await command.Execute();
            await command.Execute();
            var again = shell.Detect();

            Assert.Same(again, await Task.WhenAny(again, Task.Delay(5000)));
        }
    }
}
