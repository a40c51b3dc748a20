/*
 * Parses artifact responses by giving the shared base parser a factory that wraps raw XML in a
 * SamlArtifactResponseWrapper, while the decryption service and options pass to the base
 * unchanged.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Parsers;

public class SamlArtifactResponseWrapperParser : SamlResponseParserBase<SamlArtifactResponseWrapper>
{
    public SamlArtifactResponseWrapperParser(ISamlDecryptionService decryptionService, SamlSpOptions samlOptions)
        : base(decryptionService, samlOptions)
    { }

    protected override SamlArtifactResponseWrapper CreateSamlResponse(string xmlString)
    {
        return new SamlArtifactResponseWrapper(xmlString);
    }
}
