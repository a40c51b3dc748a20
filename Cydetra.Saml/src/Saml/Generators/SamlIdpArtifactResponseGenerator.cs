using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

/// <summary>
/// The identity provider's artifact responder. Unlike the service provider's it has the encryption
/// service, so responses for service providers that want encrypted assertions can be resolved.
/// </summary>
public class SamlIdpArtifactResponseGenerator : SamlBaseArtifactResponseGenerator
{
    public SamlIdpArtifactResponseGenerator(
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
        ISamlMessageXmlSerializer samlMessageXmlSerializer)
        : base(bindingService, signingService, encryptionService, dateTimeService, timeComparer, signingCertificateStore, artifactStore, samlOptions, signingOptions, logger, samlMessageXmlSerializer)
    {
    }
}
