/*
 * Holds the choices made during installation, starting from defaults. InstallationSettings is the
 * root. Its authority, Admin UI and certificate groups are created with it and exposed without
 * setters, so they are never null and are changed member by member. Through the shell service, the
 * migration runner reads the two history-insert flags. The connection test runner reads DbProvider
 * and the IdentityServer, Identity and audit connection strings.
 */
namespace AdminUI.Installer.UI.Models
{
    public class InstallationSettings
    {
        public const string UrlFormat = "{0}://{1}:{2}";
        public const string DefaultHttpScheme = "https";
        public const string DefaultHostName = "localhost";

        public AuthoritySettings AuthoritySettings { get; } = new AuthoritySettings();
        public string IdentityServerConnectionString { get; set; }
        public string IdentityConnectionString { get; set; }
        public string OperationalConnectionString { get; set; }
        /// <summary>
        /// Must match one of the DatabaseConstants names exactly to select that provider in the
        /// connection test; other values fall back to SQL Server there.
        /// </summary>
        public string DbProvider { get; set; } = DatabaseConstants.SqlServer;
        public bool RequiresSameSiteIISProcessing { get; set; }
        public bool IsFreshInstall { get; set; }
        public bool IsUninstall { get; set; }
        public bool InstallSample { get; set; } = true;
        public string InstallLocation { get; set; } = @"C:\Program Files\Contoso Software";
        public AdminUISettings AdminUiSettings { get; } = new AdminUISettings();
        public CertificateSettings CertificateSettings { get; } = new CertificateSettings();
    }

    public class CertificateSettings
    {
        public string Name { get; set; }
        /// <summary>
        /// Holds one of the CertificateInstallationType strings, compared as text.
        /// </summary>
        public string InstallationType { get; set; } = CertificateInstallationType.None;
        public CertStore Store { get; set; } = new CertStore();
    }

    /// <summary>
    /// String constants rather than an enum, so the values travel as plain text and nothing stops a
    /// value outside this set.
    /// </summary>
    public class CertificateInstallationType
    {
        public const string None = "None";
        public const string CertificateSelected = "CertificateSelected";
        public const string CertificateGenerated = "CertificateGenerated";
        public const string Upgrading = "Upgrading";
    }

    /// <summary>
    /// Flat store of Admin UI options. Its defaults describe a local install: API on port 5002 and
    /// UI on port 5001, both https on localhost.
    /// </summary>
    public class AdminUISettings
    {
        public string EFLoggingMinimumLevel { get; set; } = "Warning";
        public bool LogsEnabled { get; set; } = true;
        public bool AuditReadActions { get; set; }
        public string AuditConnectionString { get; set; }
        public string AuditCulture { get; set; } = "en-GB";
        public string PreviousUIWebsiteName { get; set; }
        public string LicenseKey { get; set; }
        public string WebhookClientId { get; set; }
        public string WebhookClientSecret { get; set; }
        public string APIScheme { get; set; } = InstallationSettings.DefaultHttpScheme;
        public string APIHostname { get; set; } = InstallationSettings.DefaultHostName;
        public int APIPort { get; set; } = 5002;
        public string APIWebsiteName { get; set; } = "AdminAPI";
        public string UIScheme { get; set; } = InstallationSettings.DefaultHttpScheme;
        public string UIHostname { get; set; } = InstallationSettings.DefaultHostName;
        public int UIPort { get; set; } = 5001;
        public bool TargetIdentityServer4 { get; set; }
        public string UIWebsiteName { get; set; } = "AdminUI";
        public string LogLocation { get; set; } = @"C:\logs\AdminUI\";
        public bool MigrateAdminUI { get; set; } = true;
        public bool MigrateIdentity { get; set; } = true;
        public bool MigrateIdentityServer { get; set; } = true;
        public bool MigrateAuditing { get; set; } = true;
        /// <summary>
        /// Read by the migration runner only when a store's schema check reports Skipped. True
        /// means that store's migration still runs, in its history-insert form, and false means it
        /// is left alone.
        /// </summary>
        public bool InsertIdentityMigrationHistory { get; set; } = true;
        public bool InsertIdentityServerMigrationHistory { get; set; } = true;
        /// <summary>
        /// Evaluated once per AdminUISettings instance, so each new settings object gets a
        /// different random secret unless one is assigned.
        /// </summary>
        public string UIAdminUISecret { get; set; } = System.Guid.NewGuid().ToString();
        public string UIAdminUIClientId { get; set; } = "admin_ui";
        public string PasswordResetEndpoint { get; set; }
        public string RegistrationConfirmationEndpoint { get; set; }
        public string ResetMFAEndpoint { get; set; }
        public bool AzureAppServiceLogging { get; set; }
        public bool PasswordPolicyRequireDigit { get; set; } = true;
        public bool PasswordPolicyRequireLowercase { get; set; } = true;
        public bool PasswordPolicyRequireNonAlphanumeric { get; set; } = true;
        public bool PasswordPolicyRequireUppercase { get; set; } = true;
        /// <summary>
        /// With these defaults, a password needs at least six characters and one each of digit,
        /// lowercase, uppercase and non-alphanumeric; a unique-character count of one adds no
        /// further limit.
        /// </summary>
        public int PasswordPolicyRequiredLength { get; set; } = 6;
        public int PasswordPolicyRequiredUniqueChars { get; set; } = 1;
        /// <summary>
        /// ASCII letters, digits and the five symbols - . _ @ +.
        /// </summary>
        public string UsernamePolicyAllowedUserNameCharacters { get; set; } = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._@+";
        public bool UsernamePolicyRequireUniqueEmail { get; set; } = true;
        public bool ReferenceTokensUseReferenceTokens { get; set; }
        public string ReferenceTokensSecret { get; set; }
        public string DataProtectionPersistenceType { get; set; }
        public string DataProtectionPersistenceLocation { get; set; }
        public string DataProtectionPersistenceDbProvider { get; set; }
        public string DataProtectionPersistenceDataProtectionConnectionString { get; set; }
        public string DataProtectionProtectionType { get; set; }
        public string DataProtectionProtectionKeyIdentifier { get; set; }
        public string DataProtectionProtectionClientId { get; set; }
        public string DataProtectionProtectionSecret { get; set; }
        public string DataProtectionProtectionCertificateType { get; set; }
        public string DataProtectionProtectionThumbprint { get; set; }
        public string DataProtectionProtectionCertificateLocation { get; set; }
        public string DataProtectionProtectionCertificatePassword { get; set; }
        public bool FeatureFlagsDefaultUserValidation { get; set; } = true;
        public bool FeatureFlagsAddUserPassword { get; set; }
        public bool FeatureFlagsEnableEnforcerAuthorization { get; set; }
        public string StoredProcedureSchemaPrefix { get; set; } = "dbo";
        public bool RequireHttpsMetaData { get; set; } = true;
        public string UiAppSettingsJson { get; set; }
        public string UiAppSettingsJsonLocation { get; set; }
        public bool IsDemo { get; set; }
        public bool UserManagementDisabled { get; set; }
        public string CertificateFullPath { get; set; }
    }

    public class AuthoritySettings
    {
        /// <summary>
        /// Unlike the API and UI addresses, the authority has no default scheme or host, and its
        /// port starts at zero, so all three must be set before they form a usable URL.
        /// </summary>
        public string Scheme { get; set; } = "";
        public string Hostname { get; set; } = "";
        public int Port { get; set; }
    }
}
