/*
 * Builds SAML responses and packages them for the HTTP-Redirect, HTTP-POST or artifact binding; a
 * subclass supplies the response model through CreateResponse. Each public method validates its
 * arguments, calls CreateResponse and serializes the model to an XmlElement. The redirect and POST
 * paths then sign assertions, then encrypt them, and pass the XML with RSA-SHA256 and the stored
 * signing certificate to the binding service. The artifact path stores the serialized response
 * under a new artifact with an expiration, and delivers only the artifact by the service
 * provider's or the global delivery binding. Results come back as GeneratedMessage subclasses that
 * write themselves to the HTTP response.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// The primary constructor null-checks its nine dependencies; signingService and encryptionService
/// are assigned only in the protected constructor below, and SignAssertions and EncryptAssertions
/// call them.
/// </summary>
public abstract class BaseResponseGenerator(
    ISamlBindingService bindingService,
    ISamlArtifactService artifactService,
    ISamlSigningCertificateStore signingCertificateStore,
    ISamlArtifactStore artifactStore,
    SamlOptions samlOptions,
    SamlCspOptions cspOptions,
    SigningOptions signingOptions,
    ILogger<ISamlResponseGenerator> logger,
    ISamlMessageXmlSerializer samlMessageXmlSerializer)
    : ISamlResponseGenerator 
{
    /// <summary>
    /// Each initializer throws ArgumentNullException as soon as its argument is null, so a bad
    /// registration fails at construction rather than when the first message is built.
    /// </summary>
    private readonly ISamlBindingService bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
    private readonly ISamlSigningService signingService;
    private readonly ISamlEncryptionService encryptionService;
    private readonly ISamlSigningCertificateStore signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
    private readonly ISamlArtifactStore artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
    private readonly ISamlArtifactService artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
    private readonly ILogger<ISamlResponseGenerator> logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly SigningOptions signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
    private readonly SamlCspOptions cspOptions = cspOptions ?? throw new ArgumentNullException(nameof(cspOptions));
    private readonly SamlOptions samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));

    /// <summary>
    /// Chaining through this(...) runs the primary-constructor field initializers first; the body
    /// then adds the signing and encryption services.
    /// </summary>
    protected BaseResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        ISamlEncryptionService encryptionService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SamlCspOptions cspOptions,
        SigningOptions signingOptions,
        ILogger<ISamlResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
        : this(bindingService, artifactService, signingCertificateStore, artifactStore, samlOptions, cspOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
        this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
        this.encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
    }
        
    /// <summary>
    /// Produces a GeneratedRedirectMessage whose QueryString comes from the binding service, built
    /// from the signed and encrypted response XML, the relay state echoed from the request, and the
    /// signing certificate.
    /// </summary>
    public async Task<GeneratedRedirectMessage> CreateRedirectBindingResponse(ValidatedSamlMessage request, string issuerUri)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentException(nameof(issuerUri));
        }

        logger.LogDebug("Creating SAML redirect binding response");

        // The subclass hook; the Type it sets on the response decides whether SignAssertions and
        // EncryptAssertions touch the assertion at all.
        var response = await CreateResponse(request, issuerUri);
        var relayState = request.RelayState;
        var signatureAlgorithm = SamlIdentifiers.SignatureMethods.RsaSha256;
        // The same certificate signs the assertion and is handed to the binding service for the
        // message-level signature.
        var signingCertificate = await signingCertificateStore.GetSigningCertificate();
        var samlResponse = samlMessageXmlSerializer.Serialize(response);
        // Signing runs first, so the assertion element given to the encryption service already has
        // SignMessage applied to it.
        await SignAssertions(samlResponse, response.Type, request, signingCertificate);
        await EncryptAssertions(samlResponse, response.Type, request);

        // The XML is logged only when LogSamlMessages is on and only after signing and encryption,
        // so the log shows the message as sent.
        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated SAML response:\n" + samlResponse.OuterXml);
        }

        // SAMLResponse is the parameter name the SAML HTTP bindings use for response messages.
        var queryString = await bindingService.CreateRedirectBindingQueryString(new RedirectBindingRequest
        {
            Message = samlResponse,
            MessageParameter = "SAMLResponse",
            RelayState = relayState,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = signingCertificate,
            SigningOptions = signingOptions
        });

        return new GeneratedRedirectMessage
        {
            Message = response,
            RelayState = relayState,
            QueryString = queryString
        };
    }

    /// <summary>
    /// Follows the same steps as the redirect path, but yields auto-submitting form HTML and also
    /// passes the response's Destination as the form target.
    /// </summary>
    public async Task<GeneratedPostMessage> CreatePostBindingResponse(ValidatedSamlMessage request, string issuerUri)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentException(nameof(issuerUri));
        }

        logger.LogDebug("Creating SAML post binding response");

        var response = await CreateResponse(request, issuerUri);
        var relayState = request.RelayState;
        var signatureAlgorithm = SamlIdentifiers.SignatureMethods.RsaSha256;
        var signingCertificate = await signingCertificateStore.GetSigningCertificate();
        var samlResponse = samlMessageXmlSerializer.Serialize(response);
        await SignAssertions(samlResponse, response.Type, request, signingCertificate);
        await EncryptAssertions(samlResponse, response.Type, request);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated SAML response:\n" + samlResponse.OuterXml);
        }

        // CreateResponse must set Destination; because of the null-forgiving operator, a missing
        // value fails here with a NullReferenceException.
        var html = await bindingService.CreatePostBindingHtml(new PostBindingRequest
        {
            Message = samlResponse,
            MessageParameter = "SAMLResponse",
            RelayState = relayState,
            Destination = response.Destination!.OriginalString,
            SignatureAlgorithm = signatureAlgorithm,
            SigningCertificate = signingCertificate,
            SigningOptions = signingOptions
        });

        // CspOptions travels with the result so that GeneratedPostMessage.SetResponse can emit the
        // form-post Content-Security-Policy headers.
        return new GeneratedPostMessage
        {
            Message = response,
            RelayState = relayState,
            FormPostHtml = html,
            CspOptions = cspOptions
        };
    }

    /// <summary>
    /// The response itself is not sent; it is stored, and only the artifact reference goes to the
    /// service provider, created from issuerUri and issuerArsEndpointIndex.
    /// </summary>
    public async Task<GeneratedMessage> CreateArtifactBindingResponse(ValidatedSamlMessage request, string issuerUri, int issuerArsEndpointIndex)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        if (string.IsNullOrWhiteSpace(issuerUri))
        {
            throw new ArgumentNullException(nameof(issuerUri));
        }

        logger.LogDebug("Creating SAML Artifact binding response");
        var samlResponse = await CreateResponse(request, issuerUri);
        // This serialization feeds only the log line below; StoreArtifact serializes the response
        // again itself.
        var responseXml = samlMessageXmlSerializer.Serialize(samlResponse);

        var artifact = artifactService.CreateArtifact(issuerUri, issuerArsEndpointIndex);

        // The artifact is stored before it is delivered, so it can already be resolved by the time
        // the service provider receives it.
        await StoreArtifact(request, samlResponse, artifact);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Generated and stored SAML artifact response {artifactResponse} for response {response}.", artifact, responseXml.OuterXml);
        }

        // A non-blank binding type on the service provider wins; otherwise the global option
        // applies.
        var bindingType =  GetArtifactDeliveryBindingType(request);

        switch (bindingType)
        {
            case SamlIdentifiers.ProtocolBindings.HttpRedirect:
                var queryString = await bindingService.CreateRedirectBindingQueryString(new SamlArtifactRedirectBindingRequest(artifact, request.RelayState));
                // Message carries only the Destination, so the delivered result exposes where to
                // send it without attaching the stored response body.
                return new GeneratedRedirectMessage()
                {
                    RelayState = request.RelayState,
                    QueryString = queryString,
                    Message = new SamlResponse {Destination = samlResponse.Destination}
                };
            case SamlIdentifiers.ProtocolBindings.HttpPost:
                // For POST, the form target is the request's ResponseDestination location rather
                // than the response model's Destination.
                var html = await bindingService.CreatePostBindingHtml(new SamlArtifactPostBindingRequest(artifact, request.ResponseDestination.Location, request.RelayState));
                return new GeneratedPostMessage()
                {
                    RelayState = request.RelayState,
                    FormPostHtml = html,
                    CspOptions = cspOptions,
                    Message = new SamlResponse {Destination = samlResponse.Destination}
                };
            // Any other value, including a blank global setting when the service provider has
            // none, returns an error result (IsError is true) instead of throwing; the artifact
            // has already been stored at this point.
            default:
                return new GeneratedRedirectMessage
                {
                    Error = "Unsupported artifact delivery binding type '" + bindingType + "'",
                    ErrorDescription = "Artifact can only be delivered using '" + SamlIdentifiers.ProtocolBindings.HttpPost + "' or '" + SamlIdentifiers.ProtocolBindings.HttpRedirect + "'."
                };
        }
    }

    /// <summary>
    /// The implementation must set Type, Destination, and an IssueInstant that DateTime.TryParse
    /// accepts, because the steps above and StoreArtifact rely on them.
    /// </summary>
    protected abstract Task<SamlResponse> CreateResponse(ValidatedSamlMessage request, string issuerUri);

    /// <summary>
    /// Virtual, so a subclass can change how artifacts are persisted.
    /// </summary>
    protected virtual async Task StoreArtifact(ValidatedSamlMessage request, SamlResponse response, string artifact)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }
        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }
        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }

        // IssueInstant is parsed with DateTime.TryParse, and an unparsable value aborts with
        // SamlMessageGeneratorException; for example, an instant of 12:00:00 with an
        // ArtifactLifeTime of 00:05:00 gives an expiration of 12:05:00.
        if (DateTime.TryParse(response.IssueInstant, out var creationDate) == false)
        {
            throw new SamlMessageGeneratorException("Unable to store artifact. Unable to determine message creation time.");
        }

        var samlResponse = samlMessageXmlSerializer.Serialize(response);

        // The entity ID comes from the request's Issuer, which must be present because it is
        // dereferenced with the null-forgiving operator.
        await artifactStore.Store(artifact, new SamlArtifactData
        {
            EntityId = request.Message.Issuer!.Id,
            Message = samlResponse.OuterXml,
            MessageType = response.Type,
            CreationTime = creationDate,
            Expiration = creationDate.Add(samlOptions.ArtifactLifeTime)
        });
    }

    /// <summary>
    /// Virtual, so a subclass can choose the delivery binding per request.
    /// </summary>
    protected virtual string GetArtifactDeliveryBindingType(ValidatedSamlMessage request)
    {
        // For example, a service provider with a blank ArtifactDeliveryBindingType and a global
        // HttpPost setting yields HttpPost; a null ServiceProvider also falls through to the
        // global value.
        return !string.IsNullOrWhiteSpace(request.ServiceProvider?.ArtifactDeliveryBindingType) ? request.ServiceProvider?.ArtifactDeliveryBindingType : samlOptions.ArtifactDeliveryBindingType;
    }

    /// <summary>
    /// Acts only when the message Type is Response and the service provider asks for signed
    /// assertions; any other message leaves the XML unchanged, and ServiceProvider must be non-null
    /// in that case.
    /// </summary>
    private async Task SignAssertions(System.Xml.XmlElement samlResponse, string? messageType, ValidatedSamlMessage request, X509Certificate2 signingCertificate)
    {
        if (messageType == SamlIdentifiers.MessageTypes.Response && request.ServiceProvider!.SignAssertions)
        {
            // The XmlElement indexer returns the first child Assertion element in the SAML
            // assertion namespace; a response without one throws rather than being sent unsigned.
            var assertionElement = samlResponse[SamlIdentifiers.ElementNames.Assertion, SamlIdentifiers.Namespaces.Assertion] ?? throw new SamlMessageGeneratorException("Null assertion element");
            var signature = await signingService.CreateXmlSignature(assertionElement, signingCertificate, signingOptions);
            assertionElement.SignMessage(signature);
        }
    }

    /// <summary>
    /// Acts under the same Type check as signing, gated instead by the service provider's
    /// EncryptAssertions flag.
    /// </summary>
    private async Task EncryptAssertions(System.Xml.XmlElement samlResponse, string? messageType, ValidatedSamlMessage request)
    {
        if (messageType == SamlIdentifiers.MessageTypes.Response && request.ServiceProvider!.EncryptAssertions)
        {
            var assertionElement = samlResponse[SamlIdentifiers.ElementNames.Assertion, SamlIdentifiers.Namespaces.Assertion] ?? throw new SamlMessageGeneratorException("Null assertion element");
            // The key is the RSA public key of the service provider's encryption certificate;
            // without a certificate, null is passed on.
            var encryptedData = await encryptionService.CreateEncryptedXml(assertionElement, request.ServiceProvider.EncryptionCertificate?.GetRSAPublicKey());
            samlResponse.EncryptAssertion(assertionElement, encryptedData);
        }
    }
}
