/*
 * Turns an issuer, an artifact and a destination into a SOAP payload that asks the destination to
 * resolve the artifact. CreateArtifactResolveRequest checks its arguments and has the virtual
 * CreateRequest build the request model, stamped with the current UTC time. It then serializes the
 * model to XML and hands it to the binding service along with the signing certificate and
 * algorithm. No mutable state is shared, because every field is readonly and set once in the
 * constructor.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// Builds signed ArtifactResolve requests that are sent over SOAP to swap an artifact for the
/// stored message.
/// </summary>
public class SamlArtifactResolutionRequestGenerator(
    IDateTimeService dateTimeService,
    ISamlBindingService bindingService,
    ISamlSigningCertificateStore signingCertificateStore,
    SigningOptions signingOptions,
    ILogger<ISamlArtifactResolutionRequestGenerator> logger,
    ISamlMessageXmlSerializer samlMessageXmlSerializer) : ISamlArtifactResolutionRequestGenerator
{
    /// <summary>
    /// Every dependency is null-checked when the object is built, so a missing registration fails
    /// at construction instead of on the first request.
    /// </summary>
    private readonly SigningOptions signingOptions = signingOptions ?? throw new ArgumentNullException(nameof(signingOptions));
    private readonly IDateTimeService dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    private readonly ISamlBindingService bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
    private readonly ISamlSigningCertificateStore signingCertificateStore = signingCertificateStore ?? throw new ArgumentNullException(nameof(signingCertificateStore));
    private readonly ILogger<ISamlArtifactResolutionRequestGenerator> logger = logger ?? throw new ArgumentNullException(nameof(logger));
    private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));

    public async Task<GeneratedSoapMessage> CreateArtifactResolveRequest(EntityId issuer, string artifact, Uri destination)
    {
        if (issuer == null)
        {
            throw new ArgumentNullException(nameof(issuer));
        }
        // A null, empty or whitespace-only artifact throws ArgumentNullException, not
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }
        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        logger.LogDebug("Creating SAML artifact binding resolution request");
        // CreateRequest repeats the argument checks because subclasses may call it or override it
        // on its own.
        var request = CreateRequest(issuer, artifact, destination);
        // The model is turned into an XmlElement because the binding service takes XML, not the
        // typed request.
        var element = samlMessageXmlSerializer.Serialize(request);

        // The algorithm is always RSA-SHA256, whatever SigningOptions holds, and the certificate
        // is fetched from the store again on every call.
        var soapMessage = await bindingService.CreateSoapBindingPayload(new SoapBindingRequest
        {
            Message = element,
            SignatureAlgorithm = SamlIdentifiers.SignatureMethods.RsaSha256,
            SigningCertificate = await signingCertificateStore.GetSigningCertificate(),
            SigningOptions = signingOptions
        });

        // Both the wire payload and the model are returned, so callers can read fields like
        // Artifact without parsing the SOAP XML.
        return new GeneratedSoapMessage
        {
            SoapMessage = soapMessage,
            Message = request
        };
    }

    protected virtual SamlArtifactResolutionRequest CreateRequest(EntityId issuer, string artifact, Uri destination)
    {
        if (issuer == null)
        {
            throw new ArgumentNullException(nameof(issuer));
        }
        if (string.IsNullOrWhiteSpace(artifact))
        {
            throw new ArgumentNullException(nameof(artifact));
        }
        if (destination == null)
        {
            throw new ArgumentNullException(nameof(destination));
        }

        // The time comes from the injected service, so tests can fix IssueInstant.
        var creationTime = dateTimeService.GetCurrentUtcDateTime();

        // IssueInstant is formatted from the UTC form of the offset time, so a service time of
        // 12:00+02:00 is written as 10:00 UTC. The version is always "2.0".
        return new SamlArtifactResolutionRequest
        {
            Artifact = artifact,
            Issuer = issuer,
            IssueInstant = creationTime.UtcDateTime.ToSamlDateTimeString(),
            Version = "2.0",
            Destination = destination
        };
    }
}
