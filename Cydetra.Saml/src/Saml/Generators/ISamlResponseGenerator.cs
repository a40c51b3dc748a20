using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates a SAML response to a validated request in the redirect, POST or artifact binding.
/// </summary>
public interface ISamlResponseGenerator
{
    Task<GeneratedRedirectMessage> CreateRedirectBindingResponse(ValidatedSamlMessage request, string issuerUri);
    Task<GeneratedPostMessage> CreatePostBindingResponse(ValidatedSamlMessage request, string issuerUri);
    Task<GeneratedMessage> CreateArtifactBindingResponse(ValidatedSamlMessage request, string issuerUri, int issuerArsEndpointIndex);
}
