namespace Cydetra.Saml.Hosting;

/// <summary>
/// The identity provider's SAML endpoints.
/// </summary>
public enum SamlEndpointName
{
    Metadata,
    SignOn,
    SingleLogout,
    ArtifactResolve
}
