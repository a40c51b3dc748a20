namespace Cydetra.Saml;

/// <summary>
/// SAML 2.0 status codes.
/// </summary>
public static class SamlStatusCodes
{
    public const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";
    /// <summary>
    /// In SAML 2.0, this marks a logout that did not complete at every session participant.
    /// </summary>
    public const string PartialLogout = "urn:oasis:names:tc:SAML:2.0:status:PartialLogout";
}
