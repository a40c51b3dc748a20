using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Web.Administration;

namespace AdminUI.Installer.CustomActions.Example
{
    /// <summary>
    /// Plays Windows Installer for a fresh install with a generated certificate on a secure site: it
    /// fills a session with the properties the MSI passes and calls each custom action in the MSI's
    /// order, printing what each returns. IIS is the stand-in's file in adminui-customactions-example
    /// under the temp folder, emptied at each run.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var root = Path.Combine(Path.GetTempPath(), "adminui-customactions-example");
            var iisFile = Path.Combine(root, "applicationHost.xml");
            Environment.SetEnvironmentVariable(ServerManager.ConfigurationPathVariable, iisFile);
            Directory.CreateDirectory(Path.Combine(root, "AdminUI"));
            File.Delete(iisFile);

            var session = new Session();
            session["LOGSFOLDER"] = Path.Combine(root, "Logs");
            session["ADMINUI_INSTALL_LOCATION"] = Path.Combine(root, "AdminUI");
            session["INSTALLATION_TYPE"] = "CertificateGenerated";
            session["SECURE_SITE"] = "yes";
            session["IS_FRESH_INSTALL"] = "True";
            session["IS_UNINSTALL"] = "False";
            session["UI_WEBSITE_NAME"] = "AdminUI";
            session["UI_HOSTNAME"] = "localhost";
            session["UI_PORT"] = "5443";
            session["INSTALL_SAMPLE_IDENTITYSERVER"] = "True";
            session["IDENTITYSERVER_HOSTNAME"] = "ids.localhost";
            session["IDENTITYSERVER_PORT"] = "5444";
            session["CERT_NAME"] = "CN=AdminUI";
            session["CERT_STORE_NAME"] = "My";
            session["CERT_LOCATION_NAME"] = "LocalMachine";
            session["UI_APPSETTINGS_LOCATION"] = Path.Combine(root, "AdminUI", "appsettings.json");
            session["UI_APPSETTINGS_JSONSTRING"] = "{ \"UiUrl\": \"https://localhost:5443\" }";

            var failed = false;
            foreach (var action in new Func<Session, ActionResult>[]
            {
                CustomActions.CreateLogsFolder,
                CustomActions.GenerateCertificate,
                CustomActions.ProcessIISSites,
                CustomActions.UpdateSSLBindings,
                CustomActions.RepopulateUiAppSettings,
            })
            {
                Console.WriteLine("== " + action.Method.Name);
                try
                {
                    var result = action(session);
                    Console.WriteLine("=> " + result);
                    failed |= result == ActionResult.Failure;
                }
                catch (Exception e)
                {
                    // Windows Installer counts an exception thrown by a custom action as a failure.
                    Console.WriteLine("=> Failure (" + e.GetType().Name + ": " + e.Message + ")");
                    failed = true;
                }
            }

            using (var iis = new ServerManager())
            {
                foreach (var site in iis.Sites)
                {
                    foreach (var binding in site.Bindings)
                    {
                        Console.WriteLine($"IIS site {site.Name} (pool {site.ApplicationDefaults.ApplicationPoolName}): {binding.Protocol} {binding.BindingInformation} certificate {(binding.CertificateHash == null ? "none" : BitConverter.ToString(binding.CertificateHash).Replace("-", string.Empty) + " in " + binding.CertificateStoreName)}");
                    }
                }
            }

            return failed ? 1 : 0;
        }
    }
}
