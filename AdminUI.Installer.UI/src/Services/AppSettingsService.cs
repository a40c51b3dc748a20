/*
 * Builds the text of the AdminUI appsettings.json from the installer settings held by the shared
 * IShellService and stores that text back on the same settings object. A fresh install fills every
 * section from the wizard values and also records the target file path. An upgrade starts from the
 * previous file's JSON, refreshes a subset of values from the wizard and carries the rest across
 * unchanged. Both paths end in the same indented Newtonsoft serialization, and no file is read or
 * written by this class.
 */
using AdminUI.Installer.UI.Models;
using Newtonsoft.Json;
using System;
using System.IO;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Service that provides functions to generate an appsettings.json file
    /// </summary>
    public class AppSettingsService : IAppSettingsService
    {
        /// <summary>
        /// The <see cref="IShellService"/> instance with installation settings.
        /// </summary>
        private readonly IShellService shellService;

        /// <summary>
        /// Constructor of the <see cref="AppSettingsService"/> class that will set its <see cref="IShellService"/> properties.
        /// </summary>
        public AppSettingsService(IShellService shellService)
        {
            // Every method reads and writes shellService.Settings, so a null service is rejected
            // at construction instead of failing on first use.
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        /// <summary>
        /// Assigns all entry settings from installation wizard to <see cref="UiAppSettingsConfiguration"/> configuration.
        /// </summary>
        public void AssignFreshInstallStateSettingsToAppSettingsJson()
        {
            // Assign full path of appsettings.json to <see cref="InstallationSettings.AdminUiSettings.UiAppSettingsJsonLocation"/> for reference.
            InstallationSettings config = this.shellService.Settings;
            // InstallLocation may or may not already end with the AdminUI folder; the check below
            // normalizes that before the file path is built.
            string installPaths = config.InstallLocation;
            // The verbatim string keeps the backslash literal; {0} is replaced by the folder,
            // giving for example C:\Apps\AdminUI\appsettings.json.
            string appSettingsPathFormat = @"{0}\appsettings.json";
            // The AdminUI subfolder is appended only when no appsettings.json exists directly in
            // InstallLocation and the location does not already end in AdminUI. Removing
            // backslashes first lets a trailing separator, as in C:\Apps\AdminUI\, still count as
            // a match. EndsWith here is case-sensitive, so a folder named adminui does not match.
            // Example: C:\Program Files with no appsettings.json in it becomes C:\Program
            // Files\AdminUI.
            if (!File.Exists(string.Format(appSettingsPathFormat, installPaths)) && !installPaths.Replace("\\", "").EndsWith("AdminUI"))
            {
                installPaths = installPaths + @"\AdminUI";
            }

            // Built from the possibly adjusted folder, so this path can differ from the one tested
            // above; it is the path recorded on the settings at the end of the method.
            var appSettingsFilePath = string.Format(appSettingsPathFormat, installPaths);

            // Configure configuration that will be used in appsettings.json
            var logging = new { LogLevel = new { Default = "Warning" } };
            // The anonymous logging object serializes as {"LogLevel":{"Default":"Warning"}}.
            // Properties not set here, such as AllowedHosts, ClientId and the endpoint settings,
            // keep their default values in the output. The operational and data-protection
            // connection strings reuse the IdentityServer connection string, and both
            // DataProtection sections start from default-constructed objects.
            UiAppSettingsConfiguration appsettingsConfig = new UiAppSettingsConfiguration
            {
                Logging = logging,
                IdentityConnectionString = config.IdentityConnectionString,
                IdentityServerConnectionString = config.IdentityServerConnectionString,
                OperationalConnectionString = config.IdentityServerConnectionString,
                AuditRecordsConnectionString = config.AdminUiSettings.AuditConnectionString,
                DataProtectionConnectionString = config.IdentityServerConnectionString,
                DbProvider = config.DbProvider,
                LicenseKey = config.AdminUiSettings.LicenseKey,
                TargetIdentityServer4 = config.AdminUiSettings.TargetIdentityServer4,
                UiUrl = UrlHelper.CreateUrlString(config.AdminUiSettings.UIScheme, config.AdminUiSettings.UIHostname, config.AdminUiSettings.UIPort),
                AuthorityUrl = UrlHelper.CreateUrlString(config.AuthoritySettings.Scheme, config.AuthoritySettings.Hostname, config.AuthoritySettings.Port),
                AuditReadActions = config.AdminUiSettings.AuditReadActions,
                AuditRecordsCulture = config.AdminUiSettings.AuditCulture,
                AdminUIClientId = config.AdminUiSettings.UIAdminUIClientId,
                AdminUIClientSecret = config.AdminUiSettings.UIAdminUISecret,
                PasswordPolicy = new PasswordPolicySettings
                {
                    RequireDigit = config.AdminUiSettings.PasswordPolicyRequireDigit,
                    RequiredLength = config.AdminUiSettings.PasswordPolicyRequiredLength,
                    RequiredUniqueChars = config.AdminUiSettings.PasswordPolicyRequiredUniqueChars,
                    RequireLowercase = config.AdminUiSettings.PasswordPolicyRequireLowercase,
                    RequireNonAlphanumeric = config.AdminUiSettings.PasswordPolicyRequireNonAlphanumeric,
                    RequireUppercase = config.AdminUiSettings.PasswordPolicyRequireUppercase
                },
                UsernamePolicy = new UserNamePolicySettings
                {
                    AllowedUserNameCharacters = config.AdminUiSettings.UsernamePolicyAllowedUserNameCharacters,
                    RequireUniqueEmail = config.AdminUiSettings.UsernamePolicyRequireUniqueEmail
                },
                ReferenceTokens = new ReferenceTokenSettings
                {
                    Secret = config.AdminUiSettings.ReferenceTokensSecret,
                    UseReferenceTokens = config.AdminUiSettings.ReferenceTokensUseReferenceTokens
                },
                DataProtection = new DataProtectionSettings()
                {
                    Persistence = new DataProtectionPersistenceSettings(),
                    Protection = new DataProtectionProtectionSettings()
                },
                FeatureFlags = new FeatureFlagSettings()
                {
                    AddUserPassword = config.AdminUiSettings.FeatureFlagsAddUserPassword,
                    DefaultUserValidation = config.AdminUiSettings.FeatureFlagsDefaultUserValidation,
                    EnableEnforcerAuthorization = config.AdminUiSettings.FeatureFlagsEnableEnforcerAuthorization
                },
            };
            // Nothing is written to disk here; the JSON text and its target path are only stored
            // on the shared settings.
            this.shellService.Settings.AdminUiSettings.UiAppSettingsJson = SerializeAppSettings(appsettingsConfig);
            // Only the fresh-install method sets this location; it is the path computed above,
            // including any appended AdminUI folder.
            this.shellService.Settings.AdminUiSettings.UiAppSettingsJsonLocation = appSettingsFilePath;
        }

        /// <summary>
        /// Assigns all entry settings from installation wizard UI to <see cref="UiAppSettingsConfiguration"/> configuration.
        /// </summary>
        public void AssignSettingsToAppSettingsJson(string existingJSON)
        {
            // The same shared settings object supplies the wizard values and receives the
            // resulting JSON.
            InstallationSettings installationSettings = this.shellService.Settings;
            // existingJSON must describe an object. A null string makes JsonConvert throw, and
            // text such as null yields a null result that the copies below dereference without a
            // check.
            UiAppSettingsConfiguration existingAppSettings = JsonConvert.DeserializeObject<UiAppSettingsConfiguration>(existingJSON);

            // On upgrade only connection, provider, licence, URL and audit values come from the
            // wizard. Logging and AllowedHosts are carried over below.
            UiAppSettingsConfiguration newAppSettings = new UiAppSettingsConfiguration
            {
                IdentityConnectionString = installationSettings.IdentityConnectionString,
                IdentityServerConnectionString = installationSettings.IdentityServerConnectionString,
                OperationalConnectionString = installationSettings.IdentityServerConnectionString,
                AuditRecordsConnectionString = installationSettings.AdminUiSettings.AuditConnectionString,
                DataProtectionConnectionString = installationSettings.IdentityServerConnectionString,
                DbProvider = installationSettings.DbProvider,
                LicenseKey = installationSettings.AdminUiSettings.LicenseKey,
                TargetIdentityServer4 = installationSettings.AdminUiSettings.TargetIdentityServer4,
                UiUrl = UrlHelper.CreateUrlString(installationSettings.AdminUiSettings.UIScheme, installationSettings.AdminUiSettings.UIHostname, installationSettings.AdminUiSettings.UIPort),
                AuthorityUrl = UrlHelper.CreateUrlString(installationSettings.AuthoritySettings.Scheme, installationSettings.AuthoritySettings.Hostname, installationSettings.AuthoritySettings.Port),
                AuditReadActions = installationSettings.AdminUiSettings.AuditReadActions,
                AuditRecordsCulture = installationSettings.AdminUiSettings.AuditCulture,
            };

            //Add back existing settings which we aren't injecting into the appsettings.json
            newAppSettings.Logging = existingAppSettings.Logging;
            // Each remaining top-level value is copied as-is, so settings the wizard cannot edit
            // survive the upgrade unchanged.
            newAppSettings.AllowedHosts = existingAppSettings.AllowedHosts;
            newAppSettings.ClientId = existingAppSettings.ClientId;
            newAppSettings.ClientSecret = existingAppSettings.ClientSecret;
            newAppSettings.PasswordResetEndpoint = existingAppSettings.PasswordResetEndpoint;
            newAppSettings.RegistrationConfirmationEndpoint = existingAppSettings.RegistrationConfirmationEndpoint;
            newAppSettings.ResetMFAEndpoint = existingAppSettings.ResetMFAEndpoint;
            newAppSettings.AzureAppServiceLogging = existingAppSettings.AzureAppServiceLogging;
            newAppSettings.EFLoggingMinimumLevel = existingAppSettings.EFLoggingMinimumLevel;
            // Unlike a fresh install, the AdminUI client id and secret are kept from the existing
            // file rather than taken from the wizard.
            newAppSettings.AdminUIClientId = existingAppSettings.AdminUIClientId;
            newAppSettings.AdminUIClientSecret = existingAppSettings.AdminUIClientSecret;
            newAppSettings.StoredProcedureSchemaPrefix = existingAppSettings.StoredProcedureSchemaPrefix;
            newAppSettings.RequireHttpsMetaData = existingAppSettings.RequireHttpsMetaData;
            newAppSettings.IsDemo = existingAppSettings.IsDemo;
            newAppSettings.UserManagementDisabled = existingAppSettings.UserManagementDisabled;
            // there is no setting for this in the UI
            newAppSettings.CertificateFullPath = existingAppSettings.CertificateFullPath;

            // Whole policy, token, data-protection and feature-flag sections come from the old
            // file, so wizard entries for these sections are not applied on upgrade.
            newAppSettings.PasswordPolicy = existingAppSettings.PasswordPolicy;
            newAppSettings.UsernamePolicy = existingAppSettings.UsernamePolicy;
            newAppSettings.ReferenceTokens = existingAppSettings.ReferenceTokens;
            newAppSettings.DataProtection = existingAppSettings.DataProtection;
            newAppSettings.FeatureFlags = existingAppSettings.FeatureFlags;

            // Overwrites only the JSON text; UiAppSettingsJsonLocation keeps whatever value it
            // already had.
            this.shellService.Settings.AdminUiSettings.UiAppSettingsJson = SerializeAppSettings(newAppSettings);
        }

        /// <summary>
        /// Helper method to serialize <see cref="UiAppSettingsConfiguration"/> to a string.
        /// </summary>
        /// <param name="appSettings">The <see cref="UiAppSettingsConfiguration"/> instance to serialize.</param>
        /// <returns>Json stringified config.</returns>
        private string SerializeAppSettings(UiAppSettingsConfiguration appSettings)
        {
            // Indented output writes one property per line; both public methods go through here,
            // so fresh and upgraded files share the same layout.
            return JsonConvert.SerializeObject(appSettings, Formatting.Indented);
        }
    }
}
