using Cydetra.Saml.Models;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Keeps the messages referred to by issued artifacts until they are resolved.
/// </summary>
public interface ISamlArtifactStore
{
    Task<SamlArtifactData?> Get(string artifact);
    Task Store(string artifact, SamlArtifactData artifactData);
    Task Remove(string artifact);
}
