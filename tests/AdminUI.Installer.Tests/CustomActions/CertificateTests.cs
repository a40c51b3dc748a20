using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AdminUI.Installer.CustomActions;
using AdminUI.Installer.UI.Services;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;
using Actions = AdminUI.Installer.CustomActions.CustomActions;

namespace AdminUI.Installer.Tests.CustomActions
{
    public class CertificateTests
    {
        [CertificateRequestFact]
        public void GenerateCertificate_PutsAdminUICertificateWithTheHostsInMyAndRoot()
        {
            var session = new Session(TextWriter.Null)
            {
                ["INSTALLATION_TYPE"] = "CertificateGenerated",
                ["UI_HOSTNAME"] = "admin.local",
                ["IDENTITYSERVER_HOSTNAME"] = "ids.local",
                ["INSTALL_SAMPLE_IDENTITYSERVER"] = "True",
            };
            // The thumbprints are recorded before the action runs. Single then fails if the action
            // added no certificate or more than one.
            var before = AdminUICertificates(StoreName.My).Select(c => c.Thumbprint).ToList();

            Assert.Equal(ActionResult.Success, Actions.GenerateCertificate(session));

            var made = AdminUICertificates(StoreName.My).Single(c => !before.Contains(c.Thumbprint));
            // The same certificate must also be in Root, so that the machine trusts it.
            Assert.Contains(AdminUICertificates(StoreName.Root), c => c.Thumbprint == made.Thumbprint);
            var sans = made.Extensions["2.5.29.17"].Format(false);
            Assert.Contains("AdminUI", sans);
            Assert.Contains("admin.local", sans);
            Assert.Contains("ids.local", sans);
            // Cleanup runs only when every assertion passes. A failed run leaves the certificate
            // in both stores.
            TestCertificate.Remove(made, StoreName.My, StoreLocation.LocalMachine);
            TestCertificate.Remove(made, StoreName.Root, StoreLocation.LocalMachine);
        }

        [Fact]
        public void GenerateCertificate_ForAnotherInstallType_MakesNothing()
        {
            var session = new Session(TextWriter.Null) { ["INSTALLATION_TYPE"] = "CertificateSelected", ["UI_HOSTNAME"] = "admin.local" };
            // Counting before and after shows that no certificate is added when the install type
            // is not CertificateGenerated.
            var before = AdminUICertificates(StoreName.My).Count;

            Assert.Equal(ActionResult.NotExecuted, Actions.GenerateCertificate(session));
            Assert.Equal(before, AdminUICertificates(StoreName.My).Count);
        }

        /// <summary>
        /// The identity server host is added only when the sample is installed, the host is not
        /// blank, and it differs from the UI host. The UI host always comes first.
        /// </summary>
        [Theory]
        [InlineData("admin.local", "ids.local", "True", "admin.local,ids.local")]
        [InlineData("admin.local", "admin.local", "True", "admin.local")]
        [InlineData("admin.local", " ", "True", "admin.local")]
        [InlineData("admin.local", "ids.local", "False", "admin.local")]
        public void GenerateHostList_AddsTheIdentityServerHostOnlyForADistinctSampleHost(string ui, string ids, string installSample, string expected)
        {
            var hosts = new CreateCertificateService(new DateTimeOffsetWrapper()).GenerateHostList(ui, ids, installSample);

            Assert.Equal(expected, string.Join(",", hosts));
        }

        [Theory]
        [InlineData(StoreName.Root)]
        public void TrustCertificate_AddsToTheLocalMachineStore(StoreName storeName)
        {
            var certificate = TestCertificate.Certificate;

            new CreateCertificateService(new DateTimeOffsetWrapper()).TrustCertificate(certificate, storeName);

            // The test reads the machine store, so it needs rights on LocalMachine.
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            Assert.Contains(store.Certificates.OfType<X509Certificate2>(), c => c.Thumbprint == certificate.Thumbprint);
            store.Close();
            TestCertificate.Remove(certificate, storeName, StoreLocation.LocalMachine);
        }

        private static List<X509Certificate2> AdminUICertificates(StoreName storeName)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // Only the exact subject "CN=AdminUI" counts, so the "CN=AdminUI Test ..." certificate
            // that other tests use is never included.
            var found = store.Certificates.OfType<X509Certificate2>().Where(c => c.Subject == "CN=AdminUI").ToList();
            store.Close();
            return found;
        }

        /// <summary>
        /// Runs only where the runtime can make certificates: Mono's System.Core has no CertificateRequest,
        /// and the copy in its System.dll throws PlatformNotSupportedException.
        /// </summary>
        private sealed class CertificateRequestFactAttribute : FactAttribute
        {
            public CertificateRequestFactAttribute()
            {
                // The type is looked up by name in System.Core, the assembly of Enumerable. If it
                // is absent, the test is skipped rather than failed.
                if (typeof(Enumerable).Assembly.GetType("System.Security.Cryptography.X509Certificates.CertificateRequest") == null)
                {
                    this.Skip = "This runtime cannot make certificates (CertificateRequest).";
                }
            }
        }
    }
}
