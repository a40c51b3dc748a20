using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Recognises the return URL a sign-on request gives the login page, and tells the request behind it.
/// </summary>
public interface ISamlReturnUrlParser
{
    /// <summary>
    /// Null when the URL is not a SAML return URL or its request has expired.
    /// </summary>
    Task<ValidatedSamlMessage> Parse(string returnUrl);

    bool IsValidReturnUrl(string returnUrl);
}
