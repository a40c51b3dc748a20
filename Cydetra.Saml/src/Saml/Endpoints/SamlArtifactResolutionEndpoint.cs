using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Endpoints;

/// <summary>
/// Answers a service provider's ArtifactResolve (SOAP, POSTed as text/xml) with the message the
/// artifact stands for. Anything else, or a request that fails validation, gets 400.
/// </summary>
public class SamlArtifactResolutionEndpoint : ISamlEndpoint
{
    private readonly ISamlArtifactResolveIdpRequestValidator validator;
    private readonly ISamlArtifactResponseGenerator responseGenerator;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly ILogger<SamlArtifactResolutionEndpoint> logger;

    public SamlArtifactResolutionEndpoint(
        ISamlArtifactResolveIdpRequestValidator validator,
        ISamlArtifactResponseGenerator responseGenerator,
        ISamlPathConfiguration pathConfiguration,
        ILogger<SamlArtifactResolutionEndpoint> logger)
    {
        this.validator = validator ?? throw new ArgumentNullException(nameof(validator));
        this.responseGenerator = responseGenerator ?? throw new ArgumentNullException(nameof(responseGenerator));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ISamlEndpointResult> Process(HttpContext context)
    {
        var request = context.Request;
        // The media type is matched by substring, so "text/xml; charset=utf-8" passes; a missing
        // header fails through "!= true".
        if (!HttpMethods.IsPost(request.Method) || request.ContentType?.Contains("text/xml", StringComparison.OrdinalIgnoreCase) != true)
        {
            this.logger.LogError("Artifact resolution request received with method {Method} and media type {ContentType}", request.Method, request.ContentType);
            return new SamlContentResult(StatusCodes.Status400BadRequest);
        }

        string body;
        // Disposing the reader also disposes the request body, so the body can be read only here.
        using (var reader = new StreamReader(request.Body))
        {
            body = await reader.ReadToEndAsync();
        }

        if (string.IsNullOrWhiteSpace(body))
        {
            this.logger.LogError("Empty artifact resolution request received");
            return new SamlContentResult(StatusCodes.Status400BadRequest);
        }

        var validation = await this.validator.Validate(body);
        if (validation.IsError)
        {
            // The validation error is not logged or returned here; the requester gets only a bare
            // 400.
            return new SamlContentResult(StatusCodes.Status400BadRequest);
        }

        var response = await this.responseGenerator.CreateSoapBindingResponse(validation.ValidatedMessage, this.pathConfiguration.IssuerUri);
        // No destination URL: the SOAP binding answers in the same HTTP exchange.
        return new SamlGeneratedMessageResult(response, null);
    }
}
