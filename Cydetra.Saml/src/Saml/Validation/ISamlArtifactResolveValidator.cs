using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
/// Validates the ArtifactResponse returned for an ArtifactResolve request.
/// </summary>
public interface ISamlArtifactResolveValidator
{
    Task<SamlValidationResult> Validate(string artifactResolution, IdentityProvider identityProvider, Saml2Id artifactRequestId);
}
