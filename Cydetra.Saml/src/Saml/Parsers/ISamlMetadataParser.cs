using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.Saml.Parsers;

/// <summary>
/// Reads identity provider settings from a metadata document.
/// </summary>
public interface ISamlMetadataParser
{
    Task<IdpOptions> Parse(string metadataXml, bool requireValidMetadataSignature);
}
