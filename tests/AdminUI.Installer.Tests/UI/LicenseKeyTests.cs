extern alias ui;

using System;
using System.Text;
using ui::AdminUI.Installer.UI.States;
using ui::AdminUI.Installer.UI.Views.LicenseKey;
using Xunit;
using EmbeddedCertificateStore = ui::Cydetra.DynamicAuthenticationProviders.Certificate.EmbeddedCertificateStore;

namespace AdminUI.Installer.Tests.UI
{
    public class LicenseKeyTests
    {
        private static readonly string UnsignedKey =
            Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"aud\":1,\"auth\":\"https://auth.local\",\"iat\":\"2030-01-01T00:00:00\"}"))
            + "." + Convert.ToBase64String(new byte[256]);

        [Theory]
        [InlineData("", "License cannot be empty")]
        [InlineData("not a licence", "License Invalid")]
        [InlineData(null, "License Invalid")]
        public void LicenseKey_RefusesTheKeyWithThePagesMessage(string key, string message)
        {
            var harness = new InstallerHarness();
            var state = harness.GoTo<ILicenseKey>();
            var viewModel = Assert.IsType<LicenseKeyViewModel>(harness.Wizard.CurrentStateViewModel);

            viewModel.LicenseValue = key ?? UnsignedKey;
            harness.Wizard.ViewModel.Next.Execute(null);

            Assert.Equal(new[] { message }, viewModel.Errors[nameof(LicenseKeyViewModel.LicenseValue)]);
            Assert.False(harness.Wizard.ViewModel.Next.CanExecute(null));
            Assert.Same(state, harness.Wizard.CurrentState);
            Assert.Equal(string.Empty, harness.Settings.AuthoritySettings.Hostname);
        }

        [Fact]
        public void LicenseKey_ChecksAgainstTheEmbeddedCertificate()
        {
            using (var key = new EmbeddedCertificateStore().GetPublicKey())
            {
                Assert.Equal(2048, key.KeySize);
            }
        }
    }
}
