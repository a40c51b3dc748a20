namespace Cydetra.Saml;

/// <summary>
/// How the authentication context of a response is compared with the requested ones (the
/// Comparison attribute of RequestedAuthnContext).
/// </summary>
public enum Comparison
{
    Exact,
    Minimum,
    Maximum,
    Better
}
