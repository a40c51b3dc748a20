/*
 * Produces an artifact resolve validator on each call by giving a new
 * SamlArtifactResolutionValidator the factory's signature validation service, time comparer and
 * logger, together with the caller's options.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;
using System;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    /// <summary>
    /// Factory is required to aid testing. 
    /// See https://github.com/dotnet/runtime/issues/36093 for context
    /// </summary>
    public class SamlArtifactResolveValidatorFactory : ISamlFactory<ISamlArtifactResolveValidator>
    {
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ILogger<ISamlArtifactResolveValidator> logger;

        /// <summary>
        /// Each argument is null-checked and throws ArgumentNullException with its name, so a
        /// faulty registration surfaces when the factory itself is constructed.
        /// </summary>
        public SamlArtifactResolveValidatorFactory(ISamlSignatureValidationService signatureValidationService, ISamlTimeComparer timeComparer, ILogger<ISamlArtifactResolveValidator> logger)
        {
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        /// <summary>
        /// Nothing is kept between calls, so two calls with the same options return two separate
        /// validators.
        /// </summary>
        public ISamlArtifactResolveValidator Create(SamlSpOptions options)
        {
            return new SamlArtifactResolutionValidator(
                this.signatureValidationService,
                timeComparer,
                options,
                logger);
        }
    }
}
