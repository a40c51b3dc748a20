namespace Cydetra.Saml.Services;

/// <summary>
/// The parts of a SAML 2.0 artifact: type code, endpoint index, source ID and message handle.
/// </summary>
public interface ISamlArtifact
{
    int TypeCode { get; }
    int EndpointIndex { get; }
    byte[] SourceId { get; }
    byte[] MessageHandle { get; }
}
