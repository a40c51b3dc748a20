/*
 * Writes the installer settings into Burn engine variables and runs the plan phase as an awaitable
 * task. Execute cancels any plan task still pending, subscribes to the plan events, writes every
 * variable, then calls Engine.Plan, so the values are in the engine before it plans. During
 * planning, each package's requested state comes from the shared Bundle model. PlanComplete
 * unsubscribes and completes the task with the plan status.
 */
using AdminUI.Installer.UI.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AdminUI.Installer.UI.Services
{
    public class PlanCommand
    {
        /// <summary>
        /// Folder names appended to InstallLocation to form the two product install paths.
        /// </summary>
        public const string AdminUIDir = "AdminUI";
        public const string ISSampleUIDir = "ISSample";

        private readonly BootstrapperApplication bootstrapper;
        private readonly InstallationSettings settings;
        private readonly Bundle bundle;
        /// <summary>
        /// Task for the plan in progress; each Execute replaces it.
        /// </summary>
        private TaskCompletionSource<int> planTcs;

        public PlanCommand(BootstrapperApplication bootstrapper, InstallationSettings settings, Bundle bundle)
        {
            this.bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
        }

        public Task Execute(LaunchAction action)
        {
            // A plan still pending from an earlier call is cancelled, so its awaiter gets a
            // cancelled task and not one that can no longer complete.
            if (planTcs != null)
            {
                planTcs.TrySetCanceled();
                planTcs = null;
            }

            planTcs = new TaskCompletionSource<int>();
            // Handlers are added on every call and removed when the plan completes.
            ObserveEngine();
            // The variables are set before Engine.Plan so the engine already holds them when
            // planning starts.
            ApplySettingsToEngine();
            bootstrapper.Engine.Plan(action);
            return planTcs.Task;
        }

        private void ObserveEngine()
        {
            bootstrapper.PlanPackageBegin += BootstrapperOnPlanPackageBegin;
            bootstrapper.PlanComplete += BootstrapperOnPlanComplete;
        }

        /// <summary>
        /// Boolean flags go in as lowercase "true"/"false" strings, ports as numeric variables, and
        /// URLs are built by UrlHelper.CreateUrlString.
        /// </summary>
        private void ApplySettingsToEngine()
        {
            //First Need to set up all the variables in the engine.
            bootstrapper.Engine.StringVariables["REQUIRES_SAMESITE_IIS_PROCESSING"] = settings.RequiresSameSiteIISProcessing ? "true" : "false";
            bootstrapper.Engine.StringVariables["ADMINUI_PREVIOUS_UI_WEBSITE_NAME"] = settings.AdminUiSettings.PreviousUIWebsiteName;
            bootstrapper.Engine.StringVariables["IS_FRESH_INSTALL"] = settings.IsFreshInstall ? "true" : "false";
            bootstrapper.Engine.StringVariables["IS_UNINSTALL"] = settings.IsUninstall ? "true" : "false";
            //AdminUI
            bootstrapper.Engine.StringVariables["ADMINUI_UI_HOSTNAME"] = settings.AdminUiSettings.UIHostname;
            bootstrapper.Engine.NumericVariables["ADMINUI_UI_PORT"] = settings.AdminUiSettings.UIPort;
            bootstrapper.Engine.StringVariables["ADMINUI_UI_WEBSITE_NAME"] = settings.AdminUiSettings.UIWebsiteName;
            bootstrapper.Engine.StringVariables["ADMINUI_UI_URL"] = UrlHelper.CreateUrlString(
                settings.AdminUiSettings.UIScheme,
                settings.AdminUiSettings.UIHostname,
                settings.AdminUiSettings.UIPort);
            bootstrapper.Engine.StringVariables["ADMINUI_API_HOSTNAME"] = settings.AdminUiSettings.APIHostname;
            bootstrapper.Engine.NumericVariables["ADMINUI_API_PORT"] = settings.AdminUiSettings.APIPort;
            bootstrapper.Engine.StringVariables["ADMINUI_API_WEBSITE_NAME"] = settings.AdminUiSettings.APIWebsiteName;
            bootstrapper.Engine.StringVariables["ADMINUI_API_URL"] = UrlHelper.CreateUrlString(
                settings.AdminUiSettings.APIScheme,
                settings.AdminUiSettings.APIHostname,
                settings.AdminUiSettings.APIPort);
            // The authority settings may have been filled from the license URL by
            // LicenseValidation.Validate when no hostname was entered.
            bootstrapper.Engine.StringVariables["ADMINUI_AUTHORITY_URL"] = UrlHelper.CreateUrlString(
                settings.AuthoritySettings.Scheme,
                settings.AuthoritySettings.Hostname,
                settings.AuthoritySettings.Port);
            bootstrapper.Engine.StringVariables["ADMINUI_LOGS_ENABLED"] = settings.AdminUiSettings.LogsEnabled ? "true" : "false";
            bootstrapper.Engine.StringVariables["ADMINUI_LOG_LOCATION"] = settings.AdminUiSettings.LogLocation;
            //Sample
            bootstrapper.Engine.StringVariables["INSTALLING_SAMPLE_IDENTITYSERVER"] = settings.InstallSample.ToString();
            // The sample identity server takes the authority's hostname and port.
            bootstrapper.Engine.StringVariables["SAMPLE_IDENTITYSERVER_HOSTNAME"] = settings.AuthoritySettings.Hostname;
            bootstrapper.Engine.NumericVariables["SAMPLE_IDENTITYSERVER_PORT"] = settings.AuthoritySettings.Port;
            bootstrapper.Engine.StringVariables["SAMPLE_IDENTITYSERVER_CONNECTIONSTRING"] = settings.IdentityServerConnectionString;

            bootstrapper.Engine.StringVariables["SAMPLE_IDENTITY_CONNECTIONSTRING"] = settings.IdentityConnectionString;
            bootstrapper.Engine.StringVariables["SAMPLE_DB_PROVIDER"] = settings.DbProvider;


            //Default install location
            bootstrapper.Engine.StringVariables["INSTALL_LOCATION"] = settings.InstallLocation;
            // For example, InstallLocation "C:\Apps" gives "C:\Apps\AdminUI" here and
            // "C:\Apps\ISSample" below.
            bootstrapper.Engine.StringVariables["ADMINUI_INSTALL_LOCATION"] = settings.InstallLocation + "\\" + AdminUIDir;
            bootstrapper.Engine.StringVariables["SAMPLE_INSTALL_LOCATION"] = settings.InstallLocation + "\\" + ISSampleUIDir;
            
            //cert
            bootstrapper.Engine.StringVariables["SECURE_SITE"] = IsInstallationTypeSecureSite();
            bootstrapper.Engine.Log(LogLevel.Verbose, $"{"SECURE SITE="}{bootstrapper.Engine.StringVariables[("SECURE_SITE")]}");
            bootstrapper.Engine.StringVariables["INSTALLATION_TYPE"] = settings.CertificateSettings.InstallationType;
            // A null certificate name is stored as "None Selected".
            bootstrapper.Engine.StringVariables["CERT_NAME"] = settings.CertificateSettings.Name ?? "None Selected";
            bootstrapper.Engine.StringVariables["CERT_STORE_NAME"] = settings.CertificateSettings.Store.Name.ToString();
            bootstrapper.Engine.StringVariables["CERT_LOCATION_NAME"] = settings.CertificateSettings.Store.Location.ToString();
            // "true" only when the authority scheme is https, in any letter case.
            bootstrapper.Engine.StringVariables["API_REQUIRE_HTTPS_METADATA"] = IsSecureSiteBoolean(settings.AuthoritySettings.Scheme);
            bootstrapper.Engine.StringVariables["UI_APPSETTINGS_JSONSTRING"] =  settings.AdminUiSettings.UiAppSettingsJson;
            bootstrapper.Engine.StringVariables["UI_APPSETTINGS_LOCATION"] = settings.AdminUiSettings.UiAppSettingsJsonLocation;
         
        }
        
        /// <summary>
        /// Unsubscribes so this command no longer reacts to later plans, then completes the task
        /// with the plan status.
        /// </summary>
        private void BootstrapperOnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            bootstrapper.Engine.Log(LogLevel.Verbose, $"Plan Complete - Status={e.Status}");
            bootstrapper.PlanPackageBegin -= BootstrapperOnPlanPackageBegin;
            bootstrapper.PlanComplete -= BootstrapperOnPlanComplete;
            planTcs.SetResult(e.Status);
        }

        private void BootstrapperOnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // Replaces the engine's requested state with the one held in the Bundle model; First
            // throws if the planned package id is not in bundle.Packages.
            e.State = bundle.Packages.First(x => x.Id == e.PackageId).RequestedState;

        }

        /// <summary>
        /// When upgrading, the site counts as secure only if the existing UI scheme is exactly
        /// "https" (case-sensitive). Otherwise it counts as secure only for "CertificateSelected"
        /// or "CertificateGenerated". For example, "Upgrading" with "https" gives "yes", and any
        /// other type gives "no".
        /// </summary>
        private string IsInstallationTypeSecureSite()
        {            
            bootstrapper.Engine.Log(LogLevel.Verbose, "InstallationType = " + settings.CertificateSettings.InstallationType);
            if (settings.CertificateSettings.InstallationType == "Upgrading")
            {
                return IsSecureSite(settings.AdminUiSettings.UIScheme == "https");
            }
            else
            {
                return IsSecureSite(settings.CertificateSettings.InstallationType == "CertificateSelected" || settings.CertificateSettings.InstallationType == "CertificateGenerated");
            }
        }
        /// <summary>
        /// Converts the flag into the "yes"/"no" strings the engine variable holds.
        /// </summary>
        private string IsSecureSite(bool https)
        {
            if (!https) return "no";
            return "yes";
        }

        /// <summary>
        /// Compares in lowercase, so "HTTPS" gives "true" and "http" gives "false".
        /// </summary>
        private string IsSecureSiteBoolean(string scheme)
        {
            if (scheme.ToLower()=="https") return "true";
            else return "false";
        }
    }
}
