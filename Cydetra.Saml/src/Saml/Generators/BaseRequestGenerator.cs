/*
 * Turns a request built by a derived class into one of three outgoing forms: a signed redirect
 * query string, an auto-posting HTML form, or an artifact that refers to a stored copy of the
 * message. Each public method calls CreateRequest, serializes the result to XML, makes a fresh
 * relay state and hands these to the binding service. The redirect and POST paths pass the store's
 * signing certificate with RSA-SHA256. The artifact path stores the serialized request under the
 * artifact with an expiry, then delivers only the artifact by the configured binding.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Configuration;
using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.IdentityModel.Metadata;

namespace Cydetra.Saml.Generators;

public abstract class BaseRequestGenerator : ISamlRequestGenerator
{
    private readonly ISamlBindingService bindingService;
    private readonly ISamlArtifactService artifactService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlArtifactStore artifactStore;
    private readonly ILogger<ISamlRequestGenerator> logger;
    private readonly SamlOptions samlOptions;
    private readonly SamlCspOptions cspOptions;
    private readonly SigningOptions signingOptions;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    /// <summary>
    /// Every dependency is required. A null argument throws ArgumentNullException at construction,
    /// so the methods below use the fields without checks.
    /// </summary>
    protected BaseRequestGenerator(ISamlBindingService bindingService, ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore, ISamlArtifactStore artifactStore,
        SamlOptions samlOptions, SamlCspOptions cspOptions, SigningOptions signingOptions, ILogger<ISamlRequestGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
    {
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.cspOptions = cspOptions ?? throw new ArgumentNullException(nameof(cspOptions));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
    }

    

    /// <summary>
    /// Derived classes supply the request for the given issuer and destination. The POST path reads
    /// the request's Destination, so it must be set there.
    /// </summary>
    protected abstract Task<SamlRequest> CreateRequest(EntityId issuer, Uri destination);

    public async Task<GeneratedRedirectMessage> CreateRedirectBindingRequest(EntityId issuer, Uri destination)
    {
        logger.LogDebug("Creating SAML redirect binding request");

        var request = await CreateRequest(issuer, destination);

        
        var requestXml = samlMessageXmlSerializer.Serialize(request);

        // The full request XML goes to the debug log only when LogSamlMessages is enabled.
        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated SAML request:\n" + requestXml.OuterXml);
        }

        // A new relay state is made for each request and returned in the result next to the query
        // string.
        var relayState = GenerateRelayState();
        var signatureAlgorithm =
            "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        // The signing certificate is fetched from the store on every call, so a replaced
        // certificate is used from the next request on.
        var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = requestXml,
            MessageParameter = "SAMLRequest",
            RelayState = relayState,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions
        });

        return new GeneratedRedirectMessage
        {
            Message = request, RelayState = relayState,
            QueryString = queryString
        };
    }

    public async Task<GeneratedPostMessage> CreatePostBindingRequest(EntityId issuer, Uri destination)
    {
        logger.LogDebug("Creating SAML post binding request");

        var request = await CreateRequest(issuer, destination);

        var requestXml = samlMessageXmlSerializer.Serialize(request);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated SAML request:\n" + requestXml.OuterXml);
        }

        var relayState = GenerateRelayState();
        var signatureAlgorithm =
            "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        // The form's target comes from the request's Destination rather than from the destination
        // argument.
        var formHtml = await bindingService.CreatePostBindingHtml(new PostBindingRequest
        {
            Message = requestXml,
            MessageParameter = "SAMLRequest",
            RelayState = relayState,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions,
            Destination = request.Destination.OriginalString
        });

        return new GeneratedPostMessage
        {
            Message = request, RelayState = relayState,
            FormPostHtml = formHtml,
            CspOptions = cspOptions
        };
    }

    public async Task<GeneratedMessage> CreateArtifactBindingRequest(EntityId issuer,
        EntityId destinationEntityId, Uri destination, int issuerArsEndpointIndex)
    {
        // Only this path checks its arguments, since issuer.Id, the destination entity used for
        // storage and destination.OriginalString are all dereferenced here.
        issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
        destinationEntityId = destinationEntityId ?? throw new ArgumentNullException(nameof(destinationEntityId));
        destination = destination ?? throw new ArgumentNullException(nameof(destination));

        logger.LogDebug("Creating SAML Artifact binding request");

        var request = await CreateRequest(issuer, destination);

        var requestXml = samlMessageXmlSerializer.Serialize(request);
        var relayState = GenerateRelayState();

        //store the message
        var artifact = artifactService.CreateArtifact(issuer.Id, issuerArsEndpointIndex);
        // The message is stored before any binding output is built. If storing throws, the
        // exception propagates and no artifact is delivered.
        await StoreArtifact(destinationEntityId, request, artifact);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated and stored SAML artifact request {artifactRequest} for request {requestXml}.",
                artifact, requestXml.OuterXml);
        }

        // Binding types are compared as exact, case-sensitive strings against the two SAML binding
        // URNs.
        if (samlOptions.ArtifactDeliveryBindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
        {
            var queryString = await bindingService.CreateRedirectBindingQueryString(
                new SamlArtifactRedirectBindingRequest(artifact, relayState));

            return new GeneratedRedirectMessage
            {
                RelayState = relayState, 
                QueryString = queryString,
                Message = request
            };
        }
        else if (samlOptions.ArtifactDeliveryBindingType == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")
        {
            var formHtml = await bindingService.CreatePostBindingHtml(new SamlArtifactPostBindingRequest(artifact,
                destination.OriginalString,
                relayState));

            return new GeneratedPostMessage
            {
                RelayState = relayState, 
                FormPostHtml = formHtml,
                CspOptions = cspOptions,
                Message = request
            };
        }

        // Any other value, including null, returns a GeneratedRedirectMessage with Error and
        // ErrorDescription instead of throwing. The request has already been stored at this point.
        return new GeneratedRedirectMessage
        {
            Error = "Unsupported artifact delivery binding type '" + samlOptions.ArtifactDeliveryBindingType + "'",
            ErrorDescription = "Artifact can only be delivered using 'urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST'" +
                               " or 'urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect'."
        };
    }

    /// <summary>
    /// Derived classes can override this to change how the artifact and its message are persisted.
    /// Each argument must be present, and a blank artifact throws.
    /// </summary>
    protected virtual async Task StoreArtifact(EntityId destinationEntityId, SamlRequest request, string artifact)
    {
        if (destinationEntityId == null) throw new ArgumentNullException(nameof(destinationEntityId));
        if (request == null) throw new ArgumentNullException(nameof(request));
        if (string.IsNullOrWhiteSpace(artifact)) throw new ArgumentNullException(nameof(artifact));

        // IssueInstant is parsed with DateTime.TryParse under the current culture, and an
        // unparsable value throws InvalidOperationException. A request issued at 12:00:00 with a
        // five-minute ArtifactLifeTime expires at 12:05:00.
        if (!DateTime.TryParse(request.IssueInstant, out var creationTime))
            throw new InvalidOperationException(
                "Unable to store artifact. Unable to determine message creation time.");
        // The request is serialized again here, and its OuterXml is the text saved with the
        // artifact.
        var requestXml = samlMessageXmlSerializer.Serialize(request);
        await artifactStore.Store(artifact, new SamlArtifactData
        {
            EntityId = destinationEntityId.Id,
            Message = requestXml.OuterXml,
            MessageType = request.Type,
            CreationTime = creationTime,
            Expiration = creationTime.Add(samlOptions.ArtifactLifeTime)
        });
    }

    protected virtual string GenerateRelayState()
    {
        // 18 random bytes are a multiple of three, so they encode to exactly 24 Base64url
        // characters with no padding.
        return Base64UrlTextEncoder.Encode(SamlCryptoRandom.CreateRandomBytes(18));
    }
}
