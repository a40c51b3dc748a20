namespace Cydetra.Saml.Services;

/// <summary>
/// Recognises the return URL a sign-on request gives the login page.
/// </summary>
public interface ISamlReturnUrlParser
{
    bool IsValidReturnUrl(string returnUrl);
}
