using System.Collections.Specialized;
using System.Security.Claims;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates an AuthnRequest a service provider sent to the identity provider.
/// </summary>
public interface ISamlSingleSignOnRequestValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, ClaimsPrincipal subject);
}

/// <summary>
/// Validates a LogoutRequest a service provider sent to the identity provider.
/// </summary>
public interface ISamlSingleLogoutRequestValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, ClaimsPrincipal subject);
}

/// <summary>
/// Validates the LogoutResponse a service provider sends back to the identity provider.
/// </summary>
public interface ISamlSingleLogoutIdpResponseValidator
{
    Task<SamlValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl);
}

/// <summary>
/// Validates an ArtifactResolve a service provider sent to the identity provider over SOAP.
/// </summary>
public interface ISamlArtifactResolveIdpRequestValidator
{
    Task<SamlValidationResult> Validate(string request);
}
