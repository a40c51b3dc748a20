extern alias ui;

using ui::AdminUI.Installer.UI.States;
using ui::AdminUI.Installer.UI.Views.LicenseKey;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    /// <summary>
    /// An empty key and a malformed key are each refused with their own message.
    /// </summary>
    public class LicenseKeyTests
    {
        [Theory]
        [InlineData("", "License cannot be empty")]
        [InlineData("not a licence", "License Invalid")]
        public void LicenseKey_RefusesTheKeyWithThePagesMessage(string key, string message)
        {
            var harness = new InstallerHarness();
            var state = harness.GoTo<ILicenseKey>();
            var viewModel = Assert.IsType<LicenseKeyViewModel>(harness.Wizard.CurrentStateViewModel);

            viewModel.LicenseValue = key;
            harness.Wizard.ViewModel.Next.Execute(null);

            // Only one message is shown for the field, even though the key is both checked and
            // refused.
            Assert.Equal(new[] { message }, viewModel.Errors[nameof(LicenseKeyViewModel.LicenseValue)]);
            // Next stays disabled while the field has an error.
            Assert.False(harness.Wizard.ViewModel.Next.CanExecute(null));
            Assert.Same(state, harness.Wizard.CurrentState);
            // The hostname is still empty, so nothing was taken from a refused key.
            Assert.Equal(string.Empty, harness.Settings.AuthoritySettings.Hostname);
        }
    }
}
