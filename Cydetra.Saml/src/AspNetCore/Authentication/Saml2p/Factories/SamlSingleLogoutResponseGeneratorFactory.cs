/*
 * Builds a generator for single logout responses sent by a service provider, one per options set.
 * The constructor holds shared services. Create adds a signing certificate store over a key
 * service for the given options, then passes the options along with their CSP and signing
 * sub-options. No HTTP context accessor is taken or passed on.
 */
using System;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlSingleLogoutResponseGeneratorFactory : ISamlFactory<ISamlSingleLogoutResponseGenerator>
    {
        private readonly ISamlBindingService bindingService;
        private readonly IDateTimeService dateTimeService;
        private readonly ISamlArtifactService artifactService;
        private readonly ISamlArtifactStore artifactStore;
        private readonly ILogger<ISamlSingleLogoutResponseGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

        public SamlSingleLogoutResponseGeneratorFactory(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            ISamlArtifactService artifactService,
            ISamlArtifactStore artifactStore,
            ILogger<ISamlSingleLogoutResponseGenerator> logger,
            ISamlMessageXmlSerializer samlMessageXmlSerializer)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
            this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.samlMessageXmlSerializer = samlMessageXmlSerializer;
        }

        /// <summary>
        /// Both sub-options are read through ?., so a null options gives null CspOptions and
        /// SigningOptions at this line instead of a NullReferenceException.
        /// </summary>
        public ISamlSingleLogoutResponseGenerator Create(SamlSpOptions options)
        {
            // Among the factories here, only this one passes CspOptions. The request generator
            // factories pass SigningOptions alone.
            return new SamlSingleLogoutResponseGenerator(
                this.bindingService,
                this.dateTimeService,
                this.artifactService,
                new SamlSigningCertificateStore(new SamlOptionsKeyService(options)),
                this.artifactStore,
                options,
                options?.CspOptions,
                options?.SigningOptions,
                this.logger,
                this.samlMessageXmlSerializer);
        }
    }
}
