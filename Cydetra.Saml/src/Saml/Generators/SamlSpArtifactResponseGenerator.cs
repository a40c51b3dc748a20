/*
 * Concrete artifact response generator that chooses the base constructor without an encryption
 * service, so encryptionService is never assigned. Everything else is passed through to the base
 * class unchanged.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

public class SamlSpArtifactResponseGenerator : SamlBaseArtifactResponseGenerator {
    public SamlSpArtifactResponseGenerator(
        ISamlBindingService bindingService,
        ISamlSigningService signingService,
        IDateTimeService dateTimeService,
        ISamlTimeComparer timeComparer,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SigningOptions signingOptions,
        ILogger<ISamlArtifactResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : base(bindingService, signingService, dateTimeService, timeComparer, signingCertificateStore, artifactStore, samlOptions, signingOptions, logger, samlMessageXmlSerializer) {
    }
}
