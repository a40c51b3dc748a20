using System.Collections.Specialized;
using System.Security.Claims;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates a SAML Response received at the assertion consumer service.
/// </summary>
public interface ISamlSingleSignOnResponseValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string entityId, IdentityProvider identityProvider, ClaimsPrincipal subject = null);
}
