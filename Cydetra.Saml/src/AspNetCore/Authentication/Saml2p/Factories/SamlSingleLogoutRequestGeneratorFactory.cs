/*
 * Builds a single logout request generator for one service provider options set. The constructor
 * captures services shared by every generator it makes. Create combines them with objects built
 * fresh for the given options: a name-ID service over the current HTTP context, and a signing
 * certificate store whose keys come from a key service over those options. Nothing built for one
 * options set is reused for another.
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
    public class SamlSingleLogoutRequestGeneratorFactory : ISamlFactory<ISamlSingleLogoutRequestGenerator>
    {
        private readonly ISamlBindingService bindingService;
        private readonly IDateTimeService dateTimeService;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ISamlArtifactService artifactService;
        private readonly ISamlArtifactStore artifactStore;
        /// <summary>
        /// Typed on the generator interface so log entries carry that category. The factory writes
        /// no entries itself and only hands the logger on.
        /// </summary>
        private readonly ILogger<ISamlSingleLogoutRequestGenerator> logger;
        private readonly ISamlMessageXmlSerializer samlMessageXmlSerializer;

        public SamlSingleLogoutRequestGeneratorFactory(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            ISamlArtifactService artifactService,
            ISamlArtifactStore artifactStore,
            IHttpContextAccessor httpContextAccessor,
            ILogger<ISamlSingleLogoutRequestGenerator> logger,
            ISamlMessageXmlSerializer samlRequestSerializer)
        {
            // Every dependency is required, so a generator is never handed out with a null
            // service.
            this.bindingService = bindingService ?? throw new ArgumentNullException(nameof(bindingService));
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.artifactService = artifactService ?? throw new ArgumentNullException(nameof(artifactService));
            this.artifactStore = artifactStore ?? throw new ArgumentNullException(nameof(artifactStore));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The serializer arrives as the parameter samlRequestSerializer but is stored as
            // samlMessageXmlSerializer. The exception names the parameter.
            this.samlMessageXmlSerializer = samlRequestSerializer ?? throw new ArgumentNullException(nameof(samlRequestSerializer));
        }

        /// <summary>
        /// Only the signing options are read here, through ?., so a null options yields a null
        /// SigningOptions argument instead of an exception at this line. The options object itself
        /// is passed on unchanged.
        /// </summary>
        public ISamlSingleLogoutRequestGenerator Create(SamlSpOptions options)
        {
            // The certificate store is rebuilt on each call from this options set, so the
            // generator signs with that set's keys rather than with one shared store.
            return new SamlSingleLogoutRequestGenerator(
                this.bindingService,
                this.dateTimeService,
                new SamlNameIdService(this.httpContextAccessor),
                this.artifactService,
                new SamlSigningCertificateStore(new SamlOptionsKeyService(options)),
                this.artifactStore,
                this.httpContextAccessor,
                options,
                options?.SigningOptions,
                this.logger,
                this.samlMessageXmlSerializer);
        }
    }
}
