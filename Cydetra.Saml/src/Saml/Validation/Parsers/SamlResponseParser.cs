/*
 * Parses SAML responses by giving the shared base parser a factory that builds a SamlResponse from
 * XML, passing the construction arguments straight to the base.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Parsers;

public class SamlResponseParser : SamlResponseParserBase<SamlResponse>
{
    public SamlResponseParser(ISamlDecryptionService decryptionService, SamlSpOptions samlOptions)
        : base(decryptionService, samlOptions)
    { }

    protected override SamlResponse CreateSamlResponse(string xmlString)
    {
        return new SamlResponse(xmlString);
    }
}
