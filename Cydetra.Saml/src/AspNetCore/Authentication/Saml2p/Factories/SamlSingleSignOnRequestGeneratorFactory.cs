/*
 * Builds a single sign-on request generator for one service provider options set. The shared
 * constructor services, including the HTTP context accessor and message serializer, are passed
 * straight through. Create adds only a signing certificate store built over a key service for the
 * options. Unlike the logout request factory, it creates no name-ID service.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlSingleSignOnRequestGeneratorFactory : ISamlFactory<ISamlSingleSignOnRequestGenerator>
    {
        private readonly ISamlBindingService bindingService;
        private readonly IDateTimeService dateTimeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ISamlArtifactService artifactService;
        private readonly ISamlArtifactStore artifactStore;
        private readonly ILogger<ISamlSingleSignOnRequestGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlRequestSerializer;

        public SamlSingleSignOnRequestGeneratorFactory(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            IHttpContextAccessor httpContextAccessor,
            ISamlArtifactService artifactService,
            ISamlArtifactStore artifactStore,
            ILogger<ISamlSingleSignOnRequestGenerator> logger,
            ISamlMessageXmlSerializer samlRequestSerializer)
        {
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
            this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.samlRequestSerializer = samlRequestSerializer ?? throw new ArgumentNullException(nameof(samlRequestSerializer));
        }

        /// <summary>
        /// options?.SigningOptions means a null options gives a null signing-options argument at
        /// this line. The certificate store and generator receive options exactly as given.
        /// </summary>
        public ISamlSingleSignOnRequestGenerator Create(SamlSpOptions options)
        {
            // A new certificate store on each call ties the signing keys to this options set. The
            // accessor is passed after the artifact store here, unlike its position in this
            // factory's own constructor.
            return new SamlSingleSignOnRequestGenerator(
                this.bindingService,
                this.dateTimeService,
                this.artifactService,
                new SamlSigningCertificateStore(new SamlOptionsKeyService(options)),
                this.artifactStore,
                this.httpContextAccessor,
                options,
                options?.SigningOptions,
                this.logger,
                this.samlRequestSerializer);
        }
    }
}
