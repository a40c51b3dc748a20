using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates a LogoutRequest sent by the identity provider.
/// </summary>
public interface ISamlSingleLogoutSpRequestValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, IdentityProvider identityProvider, ClaimsPrincipal subject = null);
}
