using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates a SAML request in the redirect, POST or artifact binding.
/// </summary>
public interface ISamlRequestGenerator
{
    Task<GeneratedRedirectMessage> CreateRedirectBindingRequest(EntityId issuer, Uri destination);
    Task<GeneratedPostMessage> CreatePostBindingRequest(EntityId issuer, Uri destination);
    Task<GeneratedMessage> CreateArtifactBindingRequest(EntityId issuer, EntityId destinationEntityId, Uri destination, int issuerArsEndpointIndex);
}
