/*
 * Concrete single logout response generator that forwards all its dependencies to the base
 * constructor without signing or encryption services.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Generators;

public class SamlSingleLogoutResponseGenerator : SamlBaseSingleLogoutResponseGenerator {
    /// <summary>
    /// The logger must be typed for ISamlSingleLogoutResponseGenerator to match the chosen base
    /// overload.
    /// </summary>
    public SamlSingleLogoutResponseGenerator(
        ISamlBindingService bindingService,
        IDateTimeService dateTimeService,
        ISamlArtifactService artifactService,
        ISamlSigningCertificateStore signingCertificateStore,
        ISamlArtifactStore artifactStore,
        SamlOptions samlOptions,
        SamlCspOptions cspOptions,
        SigningOptions signingOptions,
        ILogger<ISamlSingleLogoutResponseGenerator> logger,
        ISamlMessageXmlSerializer samlMessageXmlSerializer) : base(bindingService, dateTimeService, artifactService, signingCertificateStore, artifactStore, samlOptions, cspOptions, signingOptions, logger, samlMessageXmlSerializer) {
    }
}
