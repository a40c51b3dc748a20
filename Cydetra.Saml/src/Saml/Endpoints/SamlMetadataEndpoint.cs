using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// Publishes the identity provider's metadata on GET.
/// </summary>
public class SamlMetadataEndpoint : ISamlEndpoint
{
    private readonly IIdentityProviderMetadataGenerator metadataGenerator;
    private readonly ISamlMetadataSerializer metadataSerializer;

    public SamlMetadataEndpoint(IIdentityProviderMetadataGenerator metadataGenerator, ISamlMetadataSerializer metadataSerializer)
    {
        this.metadataGenerator = metadataGenerator ?? throw new ArgumentNullException(nameof(metadataGenerator));
        this.metadataSerializer = metadataSerializer ?? throw new ArgumentNullException(nameof(metadataSerializer));
    }

    public async Task<ISamlEndpointResult> Process(HttpContext context)
    {
        // Only GET is served. Any other method gets 405 with no body, and the generator and
        // serializer do not run.
        if (!HttpMethods.IsGet(context.Request.Method))
        {
            return new SamlContentResult(StatusCodes.Status405MethodNotAllowed);
        }

        // The metadata is generated and serialized on every GET. Nothing here caches the
        // descriptor.
        var descriptor = await this.metadataGenerator.GenerateMetadata();
        var metadata = await this.metadataSerializer.Serialize(descriptor);
        // This is the SAML metadata media type. It is not plain XML, so clients that negotiate on
        // it can recognise the document.
        return new SamlContentResult(StatusCodes.Status200OK, "application/samlmetadata+xml", metadata);
    }
}
