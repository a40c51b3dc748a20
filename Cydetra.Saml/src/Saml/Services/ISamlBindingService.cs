namespace Cydetra.Saml.Services;

/// <summary>
/// Turns a SAML message into the payload of a binding: redirect query string, auto-post HTML form or SOAP envelope.
/// </summary>
public interface ISamlBindingService
{
    Task<string> CreateRedirectBindingQueryString(RedirectBindingRequest request);
    Task<string> CreateRedirectBindingQueryString(SamlArtifactRedirectBindingRequest request);
    Task<string> CreatePostBindingHtml(PostBindingRequest request);
    Task<string> CreatePostBindingHtml(SamlArtifactPostBindingRequest request);
    Task<string> CreateSoapBindingPayload(SoapBindingRequest request);
}
