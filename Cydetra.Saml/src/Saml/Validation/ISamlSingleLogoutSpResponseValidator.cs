using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates a LogoutResponse sent by the identity provider.
/// </summary>
public interface ISamlSingleLogoutSpResponseValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string rootUrl, string issuerUri, IdentityProvider identityProvider, ClaimsPrincipal subject = null);
}
