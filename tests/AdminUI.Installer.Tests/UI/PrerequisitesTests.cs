extern alias ui;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using ui::AdminUI.Installer.UI.Views.MissingSystemRequirements;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class PrerequisitesTests
    {
        /// <summary>
        /// The real checker reading a registry given in memory.
        /// </summary>
        private class RegistryPrerequisitesChecker : PrerequisitesChecker
        {
            public RegistryPrerequisitesChecker(IShellService shellService) : base(shellService)
            {
            }

            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

            public bool RuntimeAndModule { get; set; } = true;

            /// <summary>
            /// Each registry key and value name is flattened to "key\value"; an entry that is
            /// absent reads as null.
            /// </summary>
            protected override string OpenSubKey(string keyName, string valueName) =>
                this.Values.TryGetValue(keyName + "\\" + valueName, out var value) ? value : null;

            /// <summary>
            /// The runtime and IIS module check does not read from the registry, so it is set
            /// directly.
            /// </summary>
            protected override bool HasRuntimeAndIISModule() => this.RuntimeAndModule;
        }

        /// <summary>
        /// A checker whose .NET Core check throws; the other checks pass.
        /// </summary>
        private class FailingPrerequisitesChecker : IPrerequisitesChecker
        {
            public bool HasIIS() => true;
            public bool HasNetCore() => throw new InvalidOperationException("Registry unavailable");
            public bool HasNetFramework() => true;
        }

        /// <summary>
        /// Each row leaves at most one requirement unmet. IIS "Version 6.0" or no IIS entry fails
        /// the IIS check, and framework 4.6.01590 or no framework entry fails the .NET Framework
        /// check, while 4.8.03761 passes.
        /// </summary>
        [Theory]
        [InlineData("Version 10.0", "4.8.03761", true, null)]
        [InlineData("Version 6.0", "4.8.03761", true, "IIS")]
        [InlineData(null, "4.8.03761", true, "IIS")]
        [InlineData("Version 10.0", "4.6.01590", true, "NetFx")]
        [InlineData("Version 10.0", null, true, "NetFx")]
        [InlineData("Version 10.0", "4.8.03761", false, "NetCore")]
        public async Task CheckSystemRequirements_RoutesByWhatTheRegistryReports(string iis, string netFx, bool runtime, string missing)
        {
            var harness = new InstallerHarness();
            var checker = new RegistryPrerequisitesChecker(harness.Shell) { RuntimeAndModule = runtime };
            checker.Values[PrerequisitesChecker.IISKey + "\\" + PrerequisitesChecker.IISVersionValue] = iis;
            checker.Values[PrerequisitesChecker.NetFrameworkKey + "\\" + PrerequisitesChecker.NetFrameworkVersionValue] = netFx;
            // The harness container already holds a checker; without this option, registering a
            // second one throws.
            harness.Container.Options.AllowOverridingRegistrations = true;
            harness.Container.RegisterInstance<IPrerequisitesChecker>(checker);

            await harness.GoTo<ICheckSystemRequirements>().CheckRequisitesExist();

            if (missing == null)
            {
                Assert.IsAssignableFrom<IInstallSelection>(harness.Wizard.CurrentState);
                return;
            }

            var viewModel = Assert.IsType<MissingSystemRequirementsViewModel>(harness.Wizard.CurrentStateViewModel);
            // The missing flags are filled in only once the view is loaded.
            viewModel.Loaded();
            Assert.Equal(missing == "IIS", viewModel.MissingIIS);
            Assert.Equal(missing == "NetFx", viewModel.MissingNetFx);
            Assert.Equal(missing == "NetCore", viewModel.MissingNetCore);
        }

        [Fact]
        public async Task CheckSystemRequirements_FailsWhenACheckThrows()
        {
            var harness = new InstallerHarness();
            harness.Container.Options.AllowOverridingRegistrations = true;
            harness.Container.RegisterInstance<IPrerequisitesChecker>(new FailingPrerequisitesChecker());

            // The exception propagates out; it is not turned into a missing-requirements page.
            await Assert.ThrowsAsync<InvalidOperationException>(() => harness.GoTo<ICheckSystemRequirements>().CheckRequisitesExist());
        }
    }
}
