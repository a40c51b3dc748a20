namespace Cydetra.Saml.Services;

/// <summary>
/// Creates and parses SAML 2.0 (type 0x0004) artifacts.
/// </summary>
public interface ISamlArtifactService
{
    string CreateArtifact(string entityId, int endpointIndex);
    ISamlArtifact ParseArtifact(string artifact);
    byte[] CreateSourceId(string entityId);
}
