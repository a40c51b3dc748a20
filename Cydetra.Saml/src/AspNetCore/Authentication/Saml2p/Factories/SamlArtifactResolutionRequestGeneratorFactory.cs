/*
 * Builds an artifact resolution request generator for one set of service provider options. The
 * logging, time, binding and serialization services are injected once and reused, while a signing
 * certificate store is derived from the options on every call.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    /// <summary>
    /// Factory is required to aid testing. 
    /// See https://github.com/dotnet/runtime/issues/36093 for context
    /// </summary>
    public class SamlArtifactResolutionRequestGeneratorFactory : ISamlFactory<ISamlArtifactResolutionRequestGenerator>
    {
        private readonly IDateTimeService dateTimeService;
        private readonly ISamlBindingService bindingService;
        private readonly ILogger<ISamlArtifactResolutionRequestGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;
        /// <summary>
        /// Each dependency is checked here, so a missing registration fails when the factory is
        /// constructed, with an ArgumentNullException naming the parameter.
        /// </summary>
        public SamlArtifactResolutionRequestGeneratorFactory(IDateTimeService dateTimeService, ISamlBindingService bindingService, ILogger<ISamlArtifactResolutionRequestGenerator> logger, ISamlMessageXmlSerializer samlMessageXmlSerializer)
        {
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
        }
       
        /// <summary>
        /// Every call returns a new generator with its own certificate store wrapping the given
        /// options, and the same injected service instances are handed to each. With null options
        /// the signing options argument is null, because it is read with the null-conditional
        /// operator.
        /// </summary>
        public ISamlArtifactResolutionRequestGenerator Create(SamlSpOptions options)
        {
            return new SamlArtifactResolutionRequestGenerator(
                this.dateTimeService,
                this.bindingService,
                new SamlSigningCertificateStore(new SamlOptionsKeyService(options)),
                options?.SigningOptions,
                logger,
                samlMessageXmlSerializer);
        }
    }
}
