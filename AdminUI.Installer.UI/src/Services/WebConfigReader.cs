/*
 * Fills an InstallationSettings object from an existing installation's configuration files so that
 * an install can reuse the values already deployed. ReadValuesIntoSettings picks one of two folder
 * layouts. For an Install that is a major upgrade from a version below 6.3, it reads environment
 * variables from separate Api and Ui Web.config files and hands the Ui appsettings.json to the app
 * settings service. Otherwise it parses a single appsettings.json and takes only log options from
 * the Web.config beside it. Both paths first resolve the root folder through
 * CreateFileLocationString, and the values read are written into the settings object passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdminUI.Installer.UI.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Newtonsoft.Json;

namespace AdminUI.Installer.UI.Services
{
    /// <inheritdoc />
    public class WebConfigReader : IWebConfigReader
    {
        /// <summary>
        /// Collaborators are injected: shellService supplies the launch action and receives log
        /// lines, and fileService answers whether a path exists.
        /// </summary>
        private readonly IShellService shellService;
        private readonly IFileService fileService;
        private readonly IAppSettingsService appSettingsService;
        private readonly Bundle bundle;

        /// <summary>
        /// Path templates whose {0} is the install root; for a root of C:\Sites\AdminUI the
        /// flat-layout appsettings path becomes C:\Sites\AdminUI\appsettings.json, while the older
        /// layout keeps separate Api and Ui subfolders.
        /// </summary>
        public const string PreSameSiteApiWebConfig = @"{0}\Api\Web.config";
        public const string PreSameSiteUiWebConfig = @"{0}\Ui\Web.config";
        public const string PreSameSiteUiAppSettings = @"{0}\Ui\appsettings.json";
        public const string PostSameSiteUiWebConfig = @"{0}\Web.config";
        public const string PostSameSiteUiAppSettings = @"{0}\appsettings.json";

        /// <summary>
        /// Initializes a new instance of the <see cref="WebConfigReader"/> class.
        /// </summary>
        /// <param name="shellService">shell service</param>
        /// <param name="fileService">file service</param>
        /// <param name="bundle">bundle</param>
        /// <param name="appSettingsService">app settings service</param>
        public WebConfigReader(IShellService shellService, IFileService fileService, Bundle bundle, IAppSettingsService appSettingsService)
        {
            // Each dependency is required; a null argument throws ArgumentNullException naming
            // that parameter.
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.appSettingsService = appSettingsService ?? throw new ArgumentNullException(nameof(appSettingsService));
        }

        /// <inheritdoc/>
        public void ReadValuesIntoSettings(string fileLocation, InstallationSettings settings)
        {
            // Only a missing directory is caught below; it is logged and the method returns,
            // leaving in settings whatever was filled before the failure.
            try
            {
                // All three conditions must hold to take the older layout; for example, an Install
                // whose bundle reports a MajorUpgrade from installed version 6.2 compares 6.2 <
                // 6.3 and reads the Api and Ui subfolders.
                if (shellService.Action == LaunchAction.Install
                       && bundle.RequestedOperation == RelatedOperation.MajorUpgrade
                       && bundle.InstalledVersion < new Version("6.3"))
                {
                    // The probe path is built from the unadjusted root, so the root gains an
                    // AdminUI suffix only when {root}\Ui\Web.config is absent.
                    fileLocation = CreateFileLocationString(fileLocation, string.Format(PreSameSiteUiWebConfig, fileLocation));
                    // The flag is set before any file is read, so it stays true even if reading
                    // then fails.
                    settings.RequiresSameSiteIISProcessing = true;
                    ReadSettingsFromApiAndUiConfig(fileLocation, settings);
                }
                else
                {
                    // Every other case, including any launch action other than Install and
                    // upgrades from 6.3 or later, uses the flat layout with Web.config and
                    // appsettings.json directly in the root.
                    fileLocation = CreateFileLocationString(fileLocation, string.Format(PostSameSiteUiWebConfig, fileLocation));
                    ReadSettingsFromUiAppSettings(fileLocation, settings);
                }
            }
            catch (DirectoryNotFoundException dnfe)
            {
                // The exception message is written to the shell log, and nothing after the failing
                // read is applied.
                shellService.Log(dnfe.Message);
                return;
            }
        }

        /// <summary>
        /// Returns the root unchanged when the probe file exists; otherwise it appends \AdminUI
        /// unless the root, with backslashes removed, already ends in AdminUI. For example,
        /// C:\Sites becomes C:\Sites\AdminUI, while C:\Sites\AdminUI\ stays as given because
        /// C:SitesAdminUI already ends in AdminUI. The suffix match is case-sensitive, and the
        /// returned path is not probed again.
        /// </summary>
        private string CreateFileLocationString(string rootFileLocation, string fileLocationToCheck)
        {
            // we need to validate the location as the default location does not append the AdminUI to the location
            if (!fileService.FileLocationExists(fileLocationToCheck))
            {
                if (!rootFileLocation.Replace("\\", string.Empty).EndsWith("AdminUI"))
                {
                    rootFileLocation += @"\AdminUI";
                }
            }

            return rootFileLocation;
        }

        private void ReadSettingsFromUiAppSettings(string fileLocation, InstallationSettings settings)
        {
            var uiAppSettingsLocation = string.Format(PostSameSiteUiAppSettings, fileLocation);
            var uiAppSettingsWebConfig = string.Format(PostSameSiteUiWebConfig, fileLocation);
            var json = this.ReadUiAppSettings(uiAppSettingsLocation);
            // A missing or blank appsettings.json reads as empty, so the JSON values, raw text and
            // location are all skipped and only the log settings below are applied.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // The raw JSON and its path are kept on settings before the individual values are
                // parsed out of it.
                settings.AdminUiSettings.UiAppSettingsJson = json;
                settings.AdminUiSettings.UiAppSettingsJsonLocation = uiAppSettingsLocation;
                this.ApplyUiAppSettings(json, settings);
            }

            // The Web.config is read whether or not the JSON existed, and only its log options are
            // taken here, since the other values come from the JSON.
            this.ApplyLogInformation(this.ReadWebConfig(uiAppSettingsWebConfig), settings);
        }

        private void ReadSettingsFromApiAndUiConfig(string fileLocation, InstallationSettings settings)
        {
            // The API Web.config is read first, supplying log options, database, licence, policy
            // and feature settings; the UI Web.config then supplies client, data protection and
            // URL settings.
            this.ApplyApiSettings(
                this.ReadWebConfig(string.Format(PreSameSiteApiWebConfig, fileLocation)),
                settings);
            this.ApplyUiSettings(
                this.ReadWebConfig(string.Format(PreSameSiteUiWebConfig, fileLocation)),
                settings);

            var uiAppSettingsLocation = string.Format(PreSameSiteUiAppSettings, fileLocation);
            var uiAppSettings = this.ReadUiAppSettings(uiAppSettingsLocation);
            // Unlike the flat layout, the raw JSON is not stored on settings here; it goes to the
            // app settings service and only its location is recorded.
            if (!string.IsNullOrWhiteSpace(uiAppSettings))
            {
                this.appSettingsService.AssignSettingsToAppSettingsJson(uiAppSettings);
                settings.AdminUiSettings.UiAppSettingsJsonLocation = uiAppSettingsLocation;
            }
        }

        /// <summary>
        /// Each named environment variable present in the UI Web.config overwrites one
        /// AdminUiSettings property; absent names, or a document without the expected element path,
        /// leave the properties untouched.
        /// </summary>
        private void ApplyUiSettings(XDocument? uiwebConfig, InstallationSettings settings)
        {
            var uiEnvironmentalVariables = this.EnvironmentVariables(uiwebConfig);
            this.ReadSetting(uiEnvironmentalVariables, "AdminUIClientSecret", (setting) => settings.AdminUiSettings.UIAdminUISecret = setting);
            this.ReadSetting(uiEnvironmentalVariables, "AdminUIClientId", (setting) => settings.AdminUiSettings.UIAdminUIClientId = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Persistence:Type", (setting) => settings.AdminUiSettings.DataProtectionPersistenceType = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Persistence:DbProvider", (setting) => settings.AdminUiSettings.DataProtectionPersistenceDbProvider = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Persistence:Location", (setting) => settings.AdminUiSettings.DataProtectionPersistenceLocation = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Persistence:DataProtectionConnectionString", (setting) => settings.AdminUiSettings.DataProtectionPersistenceDataProtectionConnectionString = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:Type", (setting) => settings.AdminUiSettings.DataProtectionProtectionType = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:KeyIdentifier", (setting) => settings.AdminUiSettings.DataProtectionProtectionKeyIdentifier = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:ClientId", (setting) => settings.AdminUiSettings.DataProtectionProtectionClientId = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:Secret", (setting) => settings.AdminUiSettings.DataProtectionProtectionSecret = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:CertificateType", (setting) => settings.AdminUiSettings.DataProtectionProtectionCertificateType = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:Thumbprint", (setting) => settings.AdminUiSettings.DataProtectionProtectionThumbprint = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:Location", (setting) => settings.AdminUiSettings.DataProtectionProtectionCertificateLocation = setting);
            this.ReadSetting(uiEnvironmentalVariables, "DataProtection:Protection:Password", (setting) => settings.AdminUiSettings.DataProtectionProtectionCertificatePassword = setting);
            // The URL value is passed to UrlHelper.Deconstructor with three setters that write
            // scheme, host name and port onto AdminUiSettings, so one entry fills three
            // properties.
            this.ReadSetting(
                uiEnvironmentalVariables,
                "ApiUrl",
                (setting) => UrlHelper.Deconstructor(
                    setting,
                    (uiSettings, s) => uiSettings.APIScheme = s,
                    (uiSettings, s) => uiSettings.APIHostname = s,
                    (uiSettings, i) => uiSettings.APIPort = i,
                    settings.AdminUiSettings)
            );
            this.ReadSetting(
                uiEnvironmentalVariables,
                "UiUrl",
                (setting) => UrlHelper.Deconstructor(
                    setting,
                    (uiSettings, s) => uiSettings.UIScheme = s,
                    (uiSettings, s) => uiSettings.UIHostname = s,
                    (uiSettings, i) => uiSettings.UIPort = i,
                    settings.AdminUiSettings)
            );
        }

        private void ApplyUiAppSettings(string json, InstallationSettings settings)
        {
            // Every assignment below is unconditional, so a key missing from the JSON sets its
            // target to whatever the deserialized object holds for it, rather than keeping the
            // earlier value.
            var uiAppSettings = JsonConvert.DeserializeObject<UiAppSettingsConfiguration>(json);
            settings.IdentityConnectionString = uiAppSettings.IdentityConnectionString;
            settings.IdentityServerConnectionString = uiAppSettings.IdentityServerConnectionString;
            settings.OperationalConnectionString = uiAppSettings.IdentityServerConnectionString;
            settings.AdminUiSettings.AuditConnectionString = uiAppSettings.AuditRecordsConnectionString;
            settings.AdminUiSettings.DataProtectionPersistenceDataProtectionConnectionString = uiAppSettings.DataProtectionConnectionString;
            settings.DbProvider = uiAppSettings.DbProvider;
            settings.AdminUiSettings.LicenseKey = uiAppSettings.LicenseKey;
            settings.AdminUiSettings.TargetIdentityServer4 = uiAppSettings.TargetIdentityServer4;
            settings.AdminUiSettings.AuditReadActions = uiAppSettings.AuditReadActions;
            settings.AdminUiSettings.AuditCulture = uiAppSettings.AuditRecordsCulture;
            (settings.AdminUiSettings.UIScheme,
                settings.AdminUiSettings.UIHostname,
                settings.AdminUiSettings.UIPort) = UrlHelper.Deconstructor(uiAppSettings.UiUrl);
            (settings.AuthoritySettings.Scheme,
                settings.AuthoritySettings.Hostname,
                settings.AuthoritySettings.Port) = UrlHelper.Deconstructor(uiAppSettings.AuthorityUrl);
        }

        /// <summary>
        /// Log options are applied first from the same document; every later value comes from an
        /// environmentVariable entry under aspNetCore.
        /// </summary>
        private void ApplyApiSettings(XDocument apiWebConfig, InstallationSettings settings)
        {
            // Log Info
            this.ApplyLogInformation(apiWebConfig, settings);

            // If the API Web.config lacks the element path, this list is null and every
            // ReadSetting below does nothing.
            var environmentalVariables = this.EnvironmentVariables(apiWebConfig);
            // String values are copied as read, so an entry without a value attribute sets its
            // property to an empty string.
            this.ReadSetting(environmentalVariables, "DbProvider", (setting) => settings.DbProvider = setting);
            this.ReadSetting(environmentalVariables, "IdentityConnectionString", (setting) => settings.IdentityConnectionString = setting);
            this.ReadSetting(environmentalVariables, "IdentityServerConnectionString", (setting) => settings.IdentityServerConnectionString = setting);
            this.ReadSetting(environmentalVariables, "OperationalConnectionString", (setting) => settings.OperationalConnectionString = setting);
            this.ReadSetting(environmentalVariables, "LicenseKey", (setting) => settings.AdminUiSettings.LicenseKey = setting);
            this.ReadSetting(environmentalVariables, "ClientId", (setting) => settings.AdminUiSettings.WebhookClientId = setting);
            this.ReadSetting(environmentalVariables, "ClientSecret", (setting) => settings.AdminUiSettings.WebhookClientSecret = setting);
            this.ReadSetting(environmentalVariables, "PasswordResetEndpoint", (setting) => settings.AdminUiSettings.PasswordResetEndpoint = setting);
            this.ReadSetting(environmentalVariables, "RegistrationConfirmationEndpoint", (setting) => settings.AdminUiSettings.RegistrationConfirmationEndpoint = setting);
            this.ReadSetting(environmentalVariables, "ResetMFAEndpoint", (setting) => settings.AdminUiSettings.ResetMFAEndpoint = setting);
            this.ReadSetting(environmentalVariables, "EFLoggingMinimumLevel", (setting) => settings.AdminUiSettings.EFLoggingMinimumLevel = setting);
            this.ReadSetting(environmentalVariables, "StoredProcedureSchemaPrefix", (setting) => settings.AdminUiSettings.StoredProcedureSchemaPrefix = setting);
            this.ReadSetting(environmentalVariables, "CertificateFullPath", (setting) => settings.AdminUiSettings.CertificateFullPath = setting);
            // Boolean entries go through bool.TryParse, which accepts true or false in any letter
            // case; True sets the property to true, while yes or an empty value fails and the
            // lambda writes back the property's current value.
            this.ReadSetting(environmentalVariables, "AzureAppServiceLogging", (setting) => settings.AdminUiSettings.AzureAppServiceLogging = bool.TryParse(setting, out var appServiceLoggingBool) ? appServiceLoggingBool : settings.AdminUiSettings.AzureAppServiceLogging);
            this.ReadSetting(environmentalVariables, "UserManagementDisabled", (setting) => settings.AdminUiSettings.UserManagementDisabled = bool.TryParse(setting, out var userManagementDisabledBool) ? userManagementDisabledBool : settings.AdminUiSettings.UserManagementDisabled);
            this.ReadSetting(environmentalVariables, "IsDemo", (setting) => settings.AdminUiSettings.IsDemo = bool.TryParse(setting, out var isDemo) ? isDemo : settings.AdminUiSettings.IsDemo);
            this.ReadSetting(environmentalVariables, "RequireHttpsMetadata", (setting) => settings.AdminUiSettings.RequireHttpsMetaData = bool.TryParse(setting, out var requireHttpsBool) ? requireHttpsBool : settings.AdminUiSettings.RequireHttpsMetaData);
            // AuthorityUrl is split into scheme, host name and port on AuthoritySettings rather
            // than AdminUiSettings.
            this.ReadSetting(
                environmentalVariables,
                "AuthorityUrl",
                (setting) => UrlHelper.Deconstructor(
                    setting,
                    (authoritySettings, s) => authoritySettings.Scheme = s,
                    (authoritySettings, s) => authoritySettings.Hostname = s,
                    (authoritySettings, i) => authoritySettings.Port = i,
                    settings.AuthoritySettings)
            );
            this.ReadSetting(environmentalVariables, "TargetIdentityServer4", (setting) => settings.AdminUiSettings.TargetIdentityServer4 = bool.TryParse(setting, out var targetIdentityServer4) ? targetIdentityServer4 : settings.AdminUiSettings.TargetIdentityServer4);
            this.ReadSetting(environmentalVariables, "AuditRecordsConnectionString", (setting) => settings.AdminUiSettings.AuditConnectionString = setting);
            this.ReadSetting(environmentalVariables, "AuditReadActions", (setting) => settings.AdminUiSettings.AuditReadActions = bool.TryParse(setting, out var auditReadActions) ? auditReadActions : settings.AdminUiSettings.AuditReadActions);
            this.ReadSetting(environmentalVariables, "AuditRecordsCulture", (setting) => settings.AdminUiSettings.AuditCulture = setting);
            this.ReadSetting(environmentalVariables, "ReferenceTokens:UseReferenceTokens", (setting) => settings.AdminUiSettings.ReferenceTokensUseReferenceTokens = bool.TryParse(setting, out var referenceTokensUseReferenceTokens) ? referenceTokensUseReferenceTokens : settings.AdminUiSettings.ReferenceTokensUseReferenceTokens);
            this.ReadSetting(environmentalVariables, "ReferenceTokens:Secret", (setting) => settings.AdminUiSettings.ReferenceTokensSecret = setting);
            this.ReadSetting(environmentalVariables, "UsernamePolicy:AllowedUserNameCharacters", (setting) => settings.AdminUiSettings.UsernamePolicyAllowedUserNameCharacters = setting);
            this.ReadSetting(environmentalVariables, "UsernamePolicy:RequireUniqueEmail", (setting) => settings.AdminUiSettings.UsernamePolicyRequireUniqueEmail = bool.TryParse(setting, out var usernamePolicyRequireUniqueEmail) ? usernamePolicyRequireUniqueEmail : settings.AdminUiSettings.UsernamePolicyRequireUniqueEmail);
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequireDigit", (setting) => settings.AdminUiSettings.PasswordPolicyRequireDigit = bool.TryParse(setting, out var passwordPolicyRequireDigit) ? passwordPolicyRequireDigit : settings.AdminUiSettings.PasswordPolicyRequireDigit);
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequireLowercase", (setting) => settings.AdminUiSettings.PasswordPolicyRequireLowercase = bool.TryParse(setting, out var passwordPolicyRequireLowercase) ? passwordPolicyRequireLowercase : settings.AdminUiSettings.PasswordPolicyRequireLowercase);
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequireNonAlphanumeric", (setting) => settings.AdminUiSettings.PasswordPolicyRequireNonAlphanumeric = bool.TryParse(setting, out var passwordPolicyRequireNonAlphanumeric) ? passwordPolicyRequireNonAlphanumeric : settings.AdminUiSettings.PasswordPolicyRequireNonAlphanumeric);
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequireUppercase", (setting) => settings.AdminUiSettings.PasswordPolicyRequireUppercase = bool.TryParse(setting, out var passwordPolicyRequireUppercase) ? passwordPolicyRequireUppercase : settings.AdminUiSettings.PasswordPolicyRequireUppercase);
            // Integer entries follow the same rule: 12 sets the required length to 12, while a
            // non-numeric value leaves the current length in place.
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequiredLength", (setting) => settings.AdminUiSettings.PasswordPolicyRequiredLength = int.TryParse(setting, out var passwordPolicyRequiredLength) ? passwordPolicyRequiredLength : settings.AdminUiSettings.PasswordPolicyRequiredLength);
            this.ReadSetting(environmentalVariables, "PasswordPolicy:RequiredUniqueChars", (setting) => settings.AdminUiSettings.PasswordPolicyRequiredUniqueChars = int.TryParse(setting, out var passwordPolicyRequiredUniqueChars) ? passwordPolicyRequiredUniqueChars : settings.AdminUiSettings.PasswordPolicyRequiredUniqueChars);
            this.ReadSetting(environmentalVariables, "FeatureFlags:DefaultUserValidation", (setting) => settings.AdminUiSettings.FeatureFlagsDefaultUserValidation = bool.TryParse(setting, out var featureFlagsDefaultUserValidation) ? featureFlagsDefaultUserValidation : settings.AdminUiSettings.FeatureFlagsDefaultUserValidation);
            this.ReadSetting(environmentalVariables, "FeatureFlags:AddUserPassword", (setting) => settings.AdminUiSettings.FeatureFlagsAddUserPassword = bool.TryParse(setting, out var featureFlagsAddUserPassword) ? featureFlagsAddUserPassword : settings.AdminUiSettings.FeatureFlagsAddUserPassword);
            this.ReadSetting(environmentalVariables, "FeatureFlags:EnableEnforcerAuthorization", (setting) => settings.AdminUiSettings.FeatureFlagsEnableEnforcerAuthorization = bool.TryParse(setting, out var featureFlagsEnableEnforcerAuthorization) ? featureFlagsEnableEnforcerAuthorization : settings.AdminUiSettings.FeatureFlagsEnableEnforcerAuthorization);
        }

        /// <summary>
        /// Walks configuration, system.webServer, aspNetCore and environmentVariables in turn,
        /// returning null as soon as one level is missing; element names must match exactly,
        /// including case.
        /// </summary>
        private List<XElement>? EnvironmentVariables(XDocument webConfig)
        {
            if (webConfig == null)
            {
                return null;
            }

            var configuration = webConfig.Element("configuration");
            if (configuration == null)
            {
                return null;
            }

            var systemWebServer = configuration.Element("system.webServer");
            if (systemWebServer == null)
            {
                return null;
            }

            var aspNetCore = systemWebServer.Element("aspNetCore");
            if (aspNetCore == null)
            {
                return null;
            }

            var environmentVariables = aspNetCore.Element("environmentVariables");
            if (environmentVariables == null)
            {
                return null;
            }

            // An environmentVariables element with no children yields an empty list, which
            // ReadSetting treats like null, so nothing is applied.
            return environmentVariables.Elements("environmentVariable").ToList();
        }

        /// <summary>
        /// The null-conditional chain tolerates a null document or any missing level, in which case
        /// no log setting changes.
        /// </summary>
        private void ApplyLogInformation(XDocument webConfig, InstallationSettings settings)
        {
            var aspNetCore = webConfig?
                .Element("configuration")?
                .Element("system.webServer")?
                .Element("aspNetCore");

            if (aspNetCore != null)
            {
                var stdoutLogEnabled = aspNetCore.Attribute("stdoutLogEnabled")?.Value;
                // LogsEnabled changes only when stdoutLogEnabled parses as a boolean; otherwise
                // the existing value is kept.
                if (stdoutLogEnabled != null
                    && bool.TryParse(stdoutLogEnabled, out var logsEnabled))
                {
                    // The parsed value is logged rather than the raw attribute, so a value of TRUE
                    // is logged as LogsEnabled=True.
                    shellService.Log($"Apply Setting LogsEnabled={logsEnabled}");
                    settings.AdminUiSettings.LogsEnabled = logsEnabled;
                }

                // LogLocation is always assigned once aspNetCore exists, so a missing
                // stdoutLogFile attribute clears it to an empty string.
                var logLocation = aspNetCore.Attribute("stdoutLogFile")?.Value ?? string.Empty;
                shellService.Log($"Apply Setting LogLocation={logLocation}");
                settings.AdminUiSettings.LogLocation = logLocation;
            }
        }

        private void ReadSetting(List<XElement>? environmentVariables, string configName, Action<string> setter)
        {
            // Names match exactly and case-sensitively, and if the same name appears twice only
            // the first entry is used.
            var environmentalVariable = environmentVariables?.FirstOrDefault(x => x.Attribute("name")?.Value == configName);

            if (environmentalVariable != null)
            {
                // A missing value attribute is passed on as an empty string rather than skipping
                // the setter.
                var value = environmentalVariable.Attribute("value")?.Value ?? string.Empty;
                // Only the name is logged, since values include secrets and connection strings.
                shellService.Log($"Apply Setting {configName}");
                setter(value);
            }
        }

        /// <summary>
        /// Virtual to allow mocking readings.
        /// </summary>
        /// <param name="location">file location</param>
        /// <returns>xdocument.</returns>
        protected virtual XDocument ReadWebConfig(string location) => XDocument.Load(location);

        /// <summary>
        /// Virtual to allow mocking readings.
        /// </summary>
        /// <param name="location">file location</param>
        /// <returns>contents of file.</returns>
        protected virtual string ReadUiAppSettings(string location) => File.Exists(location) ? File.ReadAllText(location) : "";
    }
}
