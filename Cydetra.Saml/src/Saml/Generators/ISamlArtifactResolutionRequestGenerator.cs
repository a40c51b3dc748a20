using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates the SOAP ArtifactResolve request for a received artifact.
/// </summary>
public interface ISamlArtifactResolutionRequestGenerator
{
    Task<GeneratedSoapMessage> CreateArtifactResolveRequest(EntityId issuer, string artifact, Uri destination);
}
