/*
 * Turns a SAML ArtifactResolve request into a signed ArtifactResponse carried over the SOAP
 * binding. CreateSoapBindingResponse looks up the stored artifact data and wraps its message in a
 * response. It then serializes the response to XML and applies, in this order, assertion signing,
 * assertion encryption and inner-message signing, all driven by the stored message type. The XML
 * is handed to the binding service for the SOAP envelope, and the artifact is removed from the
 * store only after the payload has been built. The lookup, deletion, response creation and XML
 * steps are virtual hooks that subclasses can override.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;

namespace Cydetra.Saml.Generators;

public class SamlBaseArtifactResponseGenerator : ISamlArtifactResponseGenerator {
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlBindingService bindingService;
    private readonly ISamlSigningService signingService;
    /// <summary>
    /// Only the longer constructor assigns this field; the shorter overload leaves it null.
    /// </summary>
    private readonly ISamlEncryptionService encryptionService;
    private readonly ISamlSigningCertificateStore signingCertificateStore;
    private readonly ISamlArtifactStore artifactStore;
    private readonly ISamlTimeComparer timeComparer;
    private readonly SamlOptions samlOptions;
    private readonly SigningOptions signingOptions;
    private readonly ILogger<ISamlArtifactResponseGenerator> logger;
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

    /// <summary>
    /// Chains to the shorter overload for every shared dependency, then additionally requires and
    /// stores the encryption service.
    /// </summary>
    protected SamlBaseArtifactResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        ISamlEncryptionService encryptionService,
        IDateTimeService dateTimeService,
        ISamlTimeComparer timeComparer,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlArtifactResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : this(bindingService, signingService, dateTimeService, timeComparer, signingCertificateStore, artifactStore, samlOptions, signingOptions, logger, samlMessageXmlSerializer) {
        this.encryptionService = encryptionService ?? throw new ArgumentNullException(nameof(encryptionService));
    }

    /// <summary>
    /// Null-checks and stores every dependency except the encryption service.
    /// </summary>
    protected SamlBaseArtifactResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        IDateTimeService dateTimeService,
        ISamlTimeComparer timeComparer,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlArtifactResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
        this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
        this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
    }

    public async Task<GeneratedSoapMessage> CreateSoapBindingResponse(ValidatedSamlMessage request, string issuerUri) {
        if (request == null) {
            throw new ArgumentNullException(nameof(request));
        }

        if (string.IsNullOrWhiteSpace(issuerUri)) {
            throw new ArgumentNullException(nameof(issuerUri));
        }

        logger.LogDebug("Creating SAML SOAP binding ArtifactResponse");

        // Only artifact resolution requests are accepted; any other validated message type is
        // rejected before the store is touched.
        if (request.Message is not SamlArtifactResolutionRequest artifactResolveRequest) {
            throw new ArgumentException("ValidatedSamlMessage does not contain an artifact resolution request");
        }

        // The requester's issuer ID is passed along so the lookup can confirm the artifact was
        // issued for this entity. A null result does not stop processing. The response is still
        // built without an inner message, and the XML steps below are skipped because the message
        // type is null.
        var artifactData = await RetrieveArtifactData(artifactResolveRequest.Artifact, artifactResolveRequest.Issuer.Id);

        var response = await CreateResponse(request, artifactData, issuerUri);
        var responseXml = samlMessageXmlSerializer.Serialize(response);

        var signingCertificate = await signingCertificateStore.GetSigningCertificate();

        // Order matters: the assertion is signed before it is encrypted, so its signature travels
        // inside the encrypted data. The inner message is signed last, so its signature is
        // computed over the already-encrypted assertion. Reordering would change what each
        // signature covers.
        await SignAssertions(responseXml, request, signingCertificate, artifactData?.MessageType);
        await EncryptAssertions(responseXml, request, artifactData?.MessageType);
        await SignInnerSamlMessage(responseXml, signingCertificate, artifactData?.MessageType);

        // The full response XML is written to the debug log only when LogSamlMessages is enabled.
        if (samlOptions.LogSamlMessages) {
            logger.LogDebug("Generated SAML response:\n" + responseXml.OuterXml);
        }

        // The outer SOAP payload is signed with RSA-SHA256, using the same certificate that signed
        // the inner content.
        var soapMessage = await bindingService.CreateSoapBindingPayload(new SoapBindingRequest {
            Message = responseXml,
            SignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url,
            SigningCertificate = signingCertificate,
            SigningOptions = signingOptions
        });

        var message = new GeneratedSoapMessage {
            SoapMessage = soapMessage,
            Message = response
        };

        // Deletion runs only on the success path. If any earlier step throws, the artifact stays
        // in the store.
        await DeleteArtifactData(artifactResolveRequest.Artifact);

        return message;
    }

    /// <summary>
    /// Returns null with a warning when any of three checks fails: the artifact is missing from the
    /// store, it was stored for a different entity, or its expiration is already past. For example,
    /// an artifact stored for entity "A" but resolved by "B" yields null.
    /// </summary>
    protected virtual async Task<SamlArtifactData> RetrieveArtifactData(string artifact, string destinationIssuerId) {
        var artifactData = await artifactStore.Get(artifact);

        if (artifactData == null) {
            logger.LogWarning("Failed to retrieve artifact data from store");
            return null;
        }

        if (artifactData.EntityId != destinationIssuerId) {
            logger.LogWarning("Artifact resolve request made by an invalid entity");
            return null;
        }

        if (timeComparer.IsPast(artifactData.Expiration)) {
            logger.LogWarning("Artifact resolve request made for an expired artifact");
            return null;
        }

        return artifactData;
    }

    protected virtual async Task DeleteArtifactData(string artifact) {
        await artifactStore.Remove(artifact);
    }

    /// <summary>
    /// Builds the ArtifactResponse with the current UTC time and InResponseTo set to the request
    /// ID. The stored message XML is embedded as-is. The status is Success regardless of whether
    /// artifact data was found; without data, SamlMessageXml is null.
    /// </summary>
    protected virtual Task<SamlResponse> CreateResponse(ValidatedSamlMessage request, SamlArtifactData artifactData, string issuerUri) {
        var issueInstant = dateTimeService.GetCurrentUtcDateTime();
        var response = new SamlArtifactResponse {
            Issuer = new(issuerUri),
            IssueInstant = issueInstant.UtcDateTime.ToSamlDateTimeString(),
            SamlMessageXml = artifactData?.Message,
            InResponseTo = request.Message.Id,
            Status = new("urn:oasis:names:tc:SAML:2.0:status:Success")
        };

        return Task.FromResult<SamlResponse>(response);
    }

    /// <summary>
    /// Runs only when the stored message is an authentication "Response" and the service provider
    /// requires signed assertions. It looks for a protocol-namespace Response child of the
    /// ArtifactResponse, then an assertion-namespace Assertion child of that. It throws if either
    /// element is absent.
    /// </summary>
    internal virtual async Task SignAssertions(XmlElement samlResponse, ValidatedSamlMessage request, System.Security.Cryptography.X509Certificates.X509Certificate2 signingCertificate, string innerMessageType) {
        if (innerMessageType == "Response" && request.ServiceProvider.SignAssertions) {
            var innerMessage = samlResponse["Response", "urn:oasis:names:tc:SAML:2.0:protocol"] ?? throw new SamlMessageGeneratorException("Failed to sign assertion. Null inner SAML message. Expected Authn response");
            var assertionElement = innerMessage["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"] ?? throw new SamlMessageGeneratorException("Failed to sign assertion. Null assertion element");
            var signature = await signingService.CreateXmlSignature(assertionElement, signingCertificate, signingOptions);

            assertionElement.SignMessage(signature);
        }
    }

    /// <summary>
    /// Runs only for a stored "Response" when the service provider requires encrypted assertions.
    /// The assertion is encrypted with the RSA public key of the provider's encryption certificate
    /// and then put back into the inner message in its encrypted form.
    /// </summary>
    internal virtual async Task EncryptAssertions(XmlElement samlResponse, ValidatedSamlMessage request, string innerMessageType) {
        if (innerMessageType == "Response" && request.ServiceProvider.EncryptAssertions) {
            var innerMessage = samlResponse["Response", "urn:oasis:names:tc:SAML:2.0:protocol"] ?? throw new SamlMessageGeneratorException("Failed to encrypt assertion. Null inner SAML message. Expected Authn response");
            var assertionElement = innerMessage["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"] ?? throw new SamlMessageGeneratorException("Null assertion element");
            var encryptedData = await encryptionService.CreateEncryptedXml(assertionElement, request.ServiceProvider.EncryptionCertificate?.GetRSAPublicKey());

            innerMessage.EncryptAssertion(assertionElement, encryptedData);
        }
    }

    /// <summary>
    /// The stored message type doubles as the local element name to find. For example,
    /// "LogoutResponse" locates a protocol-namespace LogoutResponse child. The step is skipped when
    /// there is no signing certificate or no message type, and it throws when the named element is
    /// missing.
    /// </summary>
    internal virtual async Task SignInnerSamlMessage(XmlElement samlResponse, System.Security.Cryptography.X509Certificates.X509Certificate2 signingCertificate, string innerMessageType) {
        if (signingCertificate != null && !string.IsNullOrWhiteSpace(innerMessageType)) {
            var innerMessage = samlResponse[innerMessageType, "urn:oasis:names:tc:SAML:2.0:protocol"] ?? throw new SamlMessageGeneratorException($"SAML message does not contain the expected inner SAML message. Expected inner message type '{innerMessageType}'");
            var signature = await signingService.CreateXmlSignature(innerMessage, signingCertificate, signingOptions);

            innerMessage.SignMessage(signature);
        }
    }
}
