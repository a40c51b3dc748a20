using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Services;

/// <summary>
/// Finds the issuing service provider by the artifact's source id, sends it a signed ArtifactResolve
/// over SOAP with the SAML SOAP client, and checks the ArtifactResponse: signature, issuer, issue
/// instant and that it answers the request.
/// </summary>
public class SamlArtifactResolutionService : ISamlArtifactResolutionService
{
    /// <summary>
    /// The name of the HttpClient that carries SOAP requests.
    /// </summary>
    public const string SoapHttpClientName = "SamlSoapHttpClient";

    private readonly ISamlArtifactService artifactService;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlArtifactResolutionRequestGenerator requestGenerator;
    private readonly ISoapRequestService soapRequestService;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlArtifactResolutionService> logger;

    public SamlArtifactResolutionService(
        ISamlArtifactService artifactService,
        IServiceProviderStore serviceProviderStore,
        ISamlEndpointService endpointService,
        ISamlArtifactResolutionRequestGenerator requestGenerator,
        ISoapRequestService soapRequestService,
        IHttpClientFactory httpClientFactory,
        ISamlSignatureValidationService signatureValidationService,
        ISamlTimeComparer timeComparer,
        ISamlPathConfiguration pathConfiguration,
        SamlIdpOptions options,
        ILogger<ISamlArtifactResolutionService> logger)
    {
        this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.requestGenerator = requestGenerator ?? throw new ArgumentNullException(nameof(requestGenerator));
        this.soapRequestService = soapRequestService ?? throw new ArgumentNullException(nameof(soapRequestService));
        this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<string> ResolveArtifact(string artifact)
    {
        // A blank or whitespace artifact is rejected as a null argument.
        if (string.IsNullOrWhiteSpace(artifact)) throw new ArgumentNullException(nameof(artifact));

        var parsedArtifact = this.artifactService.ParseArtifact(artifact);
        // Every known entity id is turned into a source id and compared, so lookup cost grows with
        // the number of service providers.
        var serviceProvider = await this.FindIssuer(parsedArtifact.SourceId)
            ?? throw new SamlArtifactResolveException("The artifact was issued by an unknown service provider");

        // The endpoint index carried in the artifact selects one of the service provider's
        // artifact resolution services. An index with no match is an error.
        var endpoint = this.endpointService.GetArsEndpoint(serviceProvider.ArtifactResolutionServices, parsedArtifact.EndpointIndex)
            ?? throw new SamlArtifactResolveException($"Service provider '{serviceProvider.EntityId}' has no artifact resolution service with index {parsedArtifact.EndpointIndex}");

        // The unparsed artifact string goes into the request, and this identity provider's issuer
        // URI is the issuer.
        var request = await this.requestGenerator.CreateArtifactResolveRequest(new EntityId(this.pathConfiguration.IssuerUri), artifact, new Uri(endpoint.Location));
        // The named client picks up whatever handler configuration is registered under
        // SoapHttpClientName.
        var response = await this.soapRequestService.SendRequest(request, this.httpClientFactory.CreateClient(SoapHttpClientName));
        // An empty reply is refused before any parsing is attempted.
        if (string.IsNullOrWhiteSpace(response))
        {
            throw new SamlArtifactResolveException("Artifact resolve failed");
        }

        // The service provider is the partner here: its entity id and certificates check the response.
        var partner = new IdentityProvider { EntityId = serviceProvider.EntityId, SigningCertificates = serviceProvider.SigningCertificates };
        // A service provider that leaves RequireSignedArtifactResponses unset does not require a
        // signed response. The response must answer request.Message.Id.
        var result = await new SamlArtifactMessageSignatureValidator(this.signatureValidationService, serviceProvider.RequireSignedArtifactResponses ?? false,
            new IdentityProviderValidator(partner,
                new IssueInstantValidator(this.timeComparer, this.options.TimeComparisonTolerance, this.options.MessageTrustLength,
                    new SamlArtifactResponseValidator(request.Message.Id,
                        new SamlSoapValidator(response))))).Validate();

        if (result.IsError)
        {
            this.logger.LogError("Artifact resolve failed: {Error} {ErrorDescription}", result.Error, result.ErrorDescription);
            throw new SamlArtifactResolveException("Artifact resolve failed: " + result.Error);
        }

        // On success the whole SOAP response is returned, not just the resolved message.
        return response;
    }

    /// <summary>
    /// Returns the first service provider whose derived source id equals the artifact's byte for
    /// byte, or null when none does.
    /// </summary>
    private async Task<ServiceProvider> FindIssuer(byte[] sourceId)
    {
        foreach (var entityId in await this.serviceProviderStore.GetAllEntityIds())
        {
            if (this.artifactService.CreateSourceId(entityId).SequenceEqual(sourceId))
            {
                return await this.serviceProviderStore.FindServiceProviderByEntityId(entityId);
            }
        }

        return null;
    }
}
