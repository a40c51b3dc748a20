namespace Cydetra.Saml.Services;

/// <summary>
/// Resolves an artifact a service provider sent, by an ArtifactResolve to that service provider's
/// artifact resolution service.
/// </summary>
public interface ISamlArtifactResolutionService
{
    /// <summary>
    /// The validated ArtifactResponse (SOAP) carrying the message; throws SamlArtifactResolveException when
    /// the artifact cannot be resolved.
    /// </summary>
    Task<string> ResolveArtifact(string artifact);
}
