namespace Cydetra.DynamicAuthenticationProviders.License;

/// <summary>
/// Defines the application area the License can be used within
/// </summary>
public enum LicenseAudience
{
    /// <summary>
    /// None
    /// </summary>
    None = 0,

    /// <summary>
    /// AdminUI
    /// </summary>	
    AdminUI = 1,

    /// <summary>
    /// SAML2P
    /// </summary>
    SAML2P = 2,

    /// <summary>
    /// WSFED
    /// </summary>
    WSFED = 3,

    /// <summary>
    /// DynamicAuth
    /// </summary>
    DynamicAuth = 4,

    /// <summary>
    /// KeyManagement
    /// </summary>
    KeyManagement = 5,

    /// <summary>
    /// Fido
    /// </summary>
    FIDO = 6,

    /// <summary>
    /// Enforcer
    /// </summary>
    Enforcer = 7,

    /// <summary>
    /// SCIM
    /// </summary>
    SCIM = 8,

    /// <summary>
    /// Risk Based Authentication
    /// </summary>
    RiskBasedAuthentication = 9
}
