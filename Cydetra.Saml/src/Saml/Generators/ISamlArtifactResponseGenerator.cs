using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Creates the SOAP ArtifactResponse carrying the stored message.
/// </summary>
public interface ISamlArtifactResponseGenerator
{
    Task<GeneratedSoapMessage> CreateSoapBindingResponse(ValidatedSamlMessage request, string issuerUri);
}
