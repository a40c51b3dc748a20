/*
 * Shape of the Admin UI's application settings JSON as handled by Newtonsoft. Top-level values are
 * flat, while password, username, reference-token, data-protection and feature-flag options sit in
 * nested objects. Every nested object starts null, and Newtonsoft by default writes an unassigned
 * one as JSON null. Booleans start false, and the only member given a value is AllowedHosts.
 */
namespace AdminUI.Installer.UI.Models
{
    using Newtonsoft.Json;

    public class UiAppSettingsConfiguration
    {
        /// <summary>
        /// Typed as object so any JSON structure can be carried; when deserialized, Newtonsoft
        /// fills it with a JObject.
        /// </summary>
        public object Logging { get; set; }
        public string UiUrl { get; set; }
        public string AuthorityUrl { get; set; }
        public string DbProvider { get; set; }
        public string IdentityConnectionString { get; set; }
        public string IdentityServerConnectionString { get; set; }
        public string OperationalConnectionString { get; set; }
        public string AuditRecordsConnectionString { get; set; }
        public string DataProtectionConnectionString { get; set; }
        public string AuditRecordsCulture { get; set; }
        public bool AuditReadActions { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string PasswordResetEndpoint { get; set; }
        public string ResetMFAEndpoint { get; set; }
        public string RegistrationConfirmationEndpoint { get; set; }
        public bool AzureAppServiceLogging { get; set; }
        public string EFLoggingMinimumLevel { get; set; }
        public string AdminUIClientId { get; set; }
        public string AdminUIClientSecret { get; set; }
        public PasswordPolicySettings PasswordPolicy { get; set; }
        public UserNamePolicySettings UsernamePolicy { get; set; }
        public ReferenceTokenSettings ReferenceTokens { get; set; }
        public DataProtectionSettings DataProtection { get; set; }
        public FeatureFlagSettings FeatureFlags { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>
        /// Written as "*" unless replaced.
        /// </summary>
        public string AllowedHosts { get; set; } = "*";
        public string StoredProcedureSchemaPrefix { get; set; }
        public bool RequireHttpsMetaData { get; set; }
        public bool TargetIdentityServer4 { get; set; }
        public bool IsDemo { get; set; }
        public bool UserManagementDisabled { get; set; }
        // This renames the property from CertificateFullPath to CER_FULL_PATH when serialising and deserialising
        [JsonProperty("CER_FULL_PATH")]
        public string CertificateFullPath { get; set; }
    }

    /// <summary>
    /// Nested under ReferenceTokens; both members start at their type defaults unless assigned.
    /// </summary>
    public class ReferenceTokenSettings
    {
        public bool UseReferenceTokens { get; set; }
        public string Secret { get; set; }
    }

    /// <summary>
    /// Nested under UsernamePolicy; the allowed characters stay null unless assigned.
    /// </summary>
    public class UserNamePolicySettings
    {
        public string AllowedUserNameCharacters { get; set; }
        public bool RequireUniqueEmail { get; set; }
    }

    /// <summary>
    /// Nested under PasswordPolicy; with nothing assigned, the required length and unique-character
    /// count are zero and every flag is false.
    /// </summary>
    public class PasswordPolicySettings
    {
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireNonAlphanumeric { get; set; }
        public bool RequireUppercase { get; set; }
        public int RequiredLength { get; set; }
        public int RequiredUniqueChars { get; set; }
    }

    /// <summary>
    /// Groups the protection and persistence options under the DataProtection key.
    /// </summary>
    public class DataProtectionSettings
    {
        public DataProtectionProtectionSettings Protection { get; set; }
        public DataProtectionPersistenceSettings Persistence { get; set; }
    }

    public class DataProtectionProtectionSettings
    {
        public string Type { get; set; }
        public string Location { get; set; }
        public string DbProvider { get; set; }
    }

    public class DataProtectionPersistenceSettings
    {
        public string Type { get; set; }
        public string KeyIdentifier { get; set; }
        public string ClientId { get; set; }
        public string Secret { get; set; }
        public string CertificateType { get; set; }
        public string Thumbprint { get; set; }
        public string CertificateLocation { get; set; }
        public string CertificatePassword { get; set; }
    }

    /// <summary>
    /// Nested under FeatureFlags; each flag is false unless assigned.
    /// </summary>
    public class FeatureFlagSettings
    {
        public bool DefaultUserValidation { get; set; }
        public bool AddUserPassword { get; set; }
        public bool EnableEnforcerAuthorization { get; set; }
    }
}
