namespace Cydetra.Saml;

/// <summary>
/// Reason values of a LogoutRequest.
/// </summary>
public static class SamlLogoutReasons
{
    public const string User = "urn:oasis:names:tc:SAML:2.0:logout:user";
}
