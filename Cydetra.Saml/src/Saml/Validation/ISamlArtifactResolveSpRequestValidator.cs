using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates an ArtifactResolve request received by the service provider.
/// </summary>
public interface ISamlArtifactResolveSpRequestValidator
{
    Task<SamlValidationResult> Validate(string request, IdentityProvider identityProvider);
}
