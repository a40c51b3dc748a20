using Microsoft.IdentityModel.Protocols;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace Cydetra.Saml.Parsers;

/// <summary>
/// Lets a ConfigurationManager load and refresh identity provider settings from SAML metadata.
/// </summary>
public class IdpOptionsRetriever : IConfigurationRetriever<IdpOptions>
{
    private readonly ISamlMetadataParser metadataParser;
    private readonly bool requireValidSignature;

    public IdpOptionsRetriever(ISamlMetadataParser metadataParser, bool requireValidSignature)
    {
        this.metadataParser = metadataParser ?? throw new ArgumentNullException(nameof(metadataParser));
        this.requireValidSignature = requireValidSignature;
    }

    public async Task<IdpOptions> GetConfigurationAsync(string address, IDocumentRetriever retriever, CancellationToken cancel)
    {
        // A blank or whitespace address is also rejected as a null argument.
        if (string.IsNullOrWhiteSpace(address))
        {
            throw new ArgumentNullException(nameof(address));
        }

        if (retriever == null)
        {
            throw new ArgumentNullException(nameof(retriever));
        }

        // The fetched metadata goes to the parser with the signature flag given at construction.
        // Fetch and parse failures reach the caller unchanged.
        var metadataXml = await retriever.GetDocumentAsync(address, cancel);
        return await this.metadataParser.Parse(metadataXml, this.requireValidSignature);
    }
}
