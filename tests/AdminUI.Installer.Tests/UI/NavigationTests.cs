extern alias ui;

using System;
using System.Collections.Generic;
using ui::AdminUI.Installer.UI.States;
using ui::AdminUI.Installer.UI.Views;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class NavigationTests
    {
        /// <summary>
        /// The licence step holds the wizard until a valid key is given, so the walk past it
        /// starts behind the check, on the database step.
        /// </summary>
        [Fact]
        public void NextAndBack_WalkTheFreshInstallStepsInOrder()
        {
            var harness = new InstallerHarness();
            var wizard = harness.Wizard.ViewModel;
            var visited = new List<Type>();
            // Each press first asserts the command is enabled, then records the state it reached.
            void Press(IRelayCommand command)
            {
                Assert.True(command.CanExecute(null));
                command.Execute(null);
                visited.Add(harness.Wizard.CurrentState.GetType());
            }

            harness.GoTo<IInstallSelection>();
            Press(wizard.Install);
            ((ui::AdminUI.Installer.UI.Views.Eula.EulaViewModel)wizard.CurrentStateViewModel).Accepted = true;
            Press(wizard.Next);
            Press(wizard.Next);
            // On the licence step Next stays disabled, because no valid key has been given.
            Assert.False(wizard.Next.CanExecute(null));
            Press(wizard.Back);

            // Jumping to the config step skips past the licence check.
            harness.GoTo<IConfig>().IdentityServerConnection = "Server=db";
            Press(wizard.Next);
            Press(wizard.Next);
            Press(wizard.Next);
            Press(wizard.Next);
            Press(wizard.Next);
            Press(wizard.Back);
            Press(wizard.Back);

            Assert.Equal(
                new[] { typeof(Eula), typeof(Locations), typeof(LicenseKey), typeof(Locations), typeof(IISSetup), typeof(CertificateSetup), typeof(Auditing), typeof(Logging), typeof(Installing), typeof(Logging), typeof(Auditing) },
                visited);
            // The identity connection follows the IdentityServer connection given on the config
            // step, and the UI scheme stays "http".
            Assert.Equal(("Server=db", "http"), (harness.Settings.IdentityConnectionString, harness.Settings.AdminUiSettings.UIScheme));
        }
    }
}
