/*
 * Assembles a service provider artifact response generator from seven injected services plus
 * per-call options. The binding, signing, time, artifact store, logging and serializer services
 * are held for the factory's lifetime and shared by every generator it creates. The signing
 * certificate store is built fresh from the options on each call. Every generator receives the
 * same artifact store instance, so that store is state shared among them.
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
    public class SamlArtifactResponseGeneratorFactory : ISamlFactory<ISamlArtifactResponseGenerator>
    {
        private readonly ISamlBindingService bindingService;
        private readonly ISamlSigningService signingService;
        private readonly IDateTimeService dateTimeService;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlArtifactStore artifactStore;
        private readonly ILogger<ISamlArtifactResponseGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

        /// <summary>
        /// Every parameter is required, and a null throws ArgumentNullException naming it before
        /// the factory can be used.
        /// </summary>
        public SamlArtifactResponseGeneratorFactory(
            ISamlBindingService bindingService,
            ISamlSigningService signingService,
            IDateTimeService dateTimeService,
            ISamlTimeComparer timeComparer,
            ISamlArtifactStore artifactStore,
            ILogger<ISamlArtifactResponseGenerator> logger,
            ISamlMessageXmlSerializer samlMessageXmlSerializer)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.signingService = signingService ?? throw new ArgumentNullException(nameof(signingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.samlMessageXmlSerializer = samlMessageXmlSerializer ?? throw new ArgumentNullException(nameof(samlMessageXmlSerializer));
        }

        /// <summary>
        /// Options must not be null here, because SigningOptions is read from it directly and a
        /// null would throw NullReferenceException before the generator is built. The options
        /// object is passed twice, once whole and once as its SigningOptions.
        /// </summary>
        public ISamlArtifactResponseGenerator Create(SamlSpOptions options)
        {
            return new SamlSpArtifactResponseGenerator(
                bindingService,
                signingService,
                dateTimeService,
                timeComparer,
                new SamlSigningCertificateStore(new SamlOptionsKeyService(options)),
                artifactStore,
                options,
                options.SigningOptions,
                logger,
                samlMessageXmlSerializer);
        }
    }
}
