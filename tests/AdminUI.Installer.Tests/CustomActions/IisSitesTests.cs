using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Web.Administration;
using Xunit;
using Actions = AdminUI.Installer.CustomActions.CustomActions;

namespace AdminUI.Installer.Tests.CustomActions
{
    /// <summary>
    /// The actions that change IIS, on the stand-in's file (one per test; the tests of this class run
    /// one at a time, and no other class sets the variable).
    /// </summary>
    public sealed class IisSitesTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own configuration file, which ServerManager finds through the
        /// variable set in the constructor.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");

        public IisSitesTests()
        {
            // The environment variable is process-wide, which is why these tests must not run
            // alongside another test that sets it.
            Environment.SetEnvironmentVariable(ServerManager.ConfigurationPathVariable, this.file);
        }

        public void Dispose()
        {
            // File.Delete does not throw when a test never wrote the file.
            File.Delete(this.file);
        }

        [Fact]
        public void ProcessIISSites_FreshInstall_CreatesSiteAndPoolWithTheBinding()
        {
            var session = Install();
            // Install sets no mode, so each test sets the flags it exercises.
            session["IS_FRESH_INSTALL"] = "True";

            Assert.Equal(ActionResult.Success, Actions.ProcessIISSites(session));

            using (var iis = new ServerManager())
            {
                var site = iis.Sites["AdminUI"];
                // Binding information is IP:port:host, and an empty IP means all addresses.
                Assert.Equal("https :5443:admin.local", string.Join(",", site.Bindings.Select(b => b.Protocol + " " + b.BindingInformation)));
                Assert.Equal("AdminUI", site.ApplicationDefaults.ApplicationPoolName);
                Assert.NotNull(iis.ApplicationPools["AdminUI"]);
            }
        }

        [Fact]
        public void ProcessIISSites_Uninstall_RemovesSiteAndPool()
        {
            Seed("AdminUI");
            var session = Install();
            session["IS_UNINSTALL"] = "True";

            // Only the resulting IIS state is checked, not the return value.
            Actions.ProcessIISSites(session);

            using (var iis = new ServerManager())
            {
                Assert.Empty(iis.Sites);
                Assert.Empty(iis.ApplicationPools);
            }
        }

        [Fact]
        public void ProcessIISSites_SameSiteUpgrade_ReplacesUiAndApiSitesWithOne()
        {
            Seed("AdminUI UI", "AdminUI API");
            var session = Install();
            session["IS_FRESH_INSTALL"] = "False";
            session["REQUIRES_SAMESITE_IIS_PROCESSING"] = "True";
            session["PREVIOUS_UI_WEBSITE_NAME"] = "AdminUI UI";
            session["API_WEBSITE_NAME"] = "AdminUI API";
            session["API_PORT"] = "5001";
            session["API_HOSTNAME"] = "api.local";

            // The UI and API sites must become one site named AdminUI. It keeps the new UI binding
            // plus the API binding built from API_PORT and API_HOSTNAME, and the seeded port 80
            // bindings are dropped.
            Actions.ProcessIISSites(session);

            using (var iis = new ServerManager())
            {
                var site = Assert.Single(iis.Sites);
                Assert.Equal("AdminUI", site.Name);
                Assert.Equal(":5443:admin.local,:5001:api.local", string.Join(",", site.Bindings.Select(b => b.BindingInformation)));
                Assert.Equal("AdminUI", Assert.Single(iis.ApplicationPools).Name);
            }
        }

        [Fact]
        public void ProcessIISSites_Upgrade_RenamesSiteAndPoolAndAddsTheBinding()
        {
            Seed("Old");
            var session = Install();
            session["IS_FRESH_INSTALL"] = "False";
            session["PREVIOUS_UI_WEBSITE_NAME"] = "Old";

            Actions.ProcessIISSites(session);

            using (var iis = new ServerManager())
            {
                var site = Assert.Single(iis.Sites);
                Assert.Equal("AdminUI", site.Name);
                Assert.Equal("AdminUI", site.ApplicationDefaults.ApplicationPoolName);
                // The old site's port 80 binding stays, and the https UI binding is added after
                // it.
                Assert.Equal(":80:Old,:5443:admin.local", string.Join(",", site.Bindings.Select(b => b.BindingInformation)));
                Assert.Equal("AdminUI", Assert.Single(iis.ApplicationPools).Name);
            }
        }

        [Fact]
        public void UpdateSSLBindings_SecureSite_SetsTheCertificateAndBindingOnTheSite()
        {
            Seed("AdminUI");
            var certificate = TestCertificate.Certificate;
            // The certificate goes into the store and location that CERT_STORE_NAME and
            // CERT_LOCATION_NAME name below.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();

            // The action takes only a certificate that verifies; Mono verifies against its own trust
            // store, not X509Store's Root.
            var trusted = new Mono.Security.X509.X509Certificate(certificate.RawData);
            Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Import(trusted);
            var session = Install();
            session["INSTALLATION_TYPE"] = "CertificateSelected";
            session["CERT_NAME"] = TestCertificate.Subject;
            session["CERT_STORE_NAME"] = "My";
            session["CERT_LOCATION_NAME"] = "CurrentUser";

            var result = Actions.UpdateSSLBindings(session);
            // Cleanup runs before the assertions, so both stores are cleared even when an
            // assertion fails.
            TestCertificate.Remove(certificate, StoreName.My, StoreLocation.CurrentUser);
            Mono.Security.X509.X509StoreManager.NewCurrentUser.TrustedRoot.Remove(trusted);

            Assert.Equal(ActionResult.Success, result);
            using (var iis = new ServerManager())
            {
                // The seeded port 80 binding is replaced, leaving only one binding.
                var binding = Assert.Single(iis.Sites["AdminUI"].Bindings);
                // The binding stores the certificate's hash and store name, not the certificate
                // itself.
                Assert.Equal(certificate.GetCertHash(), binding.CertificateHash);
                Assert.Equal("My", binding.CertificateStoreName);
                Assert.Equal(":5443:admin.local", binding.BindingInformation);
            }
        }

        /// <summary>
        /// The properties of an install of the AdminUI site at https://admin.local:5443.
        /// </summary>
        private static Session Install()
        {
            // UI_PORT and UI_HOSTNAME produce the binding ":5443:admin.local" that the tests
            // expect.
            return new Session(TextWriter.Null)
            {
                ["ADMINUI_INSTALL_LOCATION"] = Path.GetTempPath(),
                ["UI_WEBSITE_NAME"] = "AdminUI",
                ["UI_PORT"] = "5443",
                ["UI_HOSTNAME"] = "admin.local",
                ["SECURE_SITE"] = "yes",
            };
        }

        /// <summary>
        /// Sites already in IIS, each in its own pool of the same name, bound to http port 80 and its name.
        /// </summary>
        private static void Seed(params string[] names)
        {
            using (var iis = new ServerManager())
            {
                foreach (var name in names)
                {
                    iis.ApplicationPools.Add(name);
                    iis.Sites.Add(name, "http", ":80:" + name, Path.GetTempPath()).ApplicationDefaults.ApplicationPoolName = name;
                }

                // A single commit writes all seeded sites and pools to the file before the action
                // opens its own ServerManager.
                iis.CommitChanges();
            }
        }
    }
}
