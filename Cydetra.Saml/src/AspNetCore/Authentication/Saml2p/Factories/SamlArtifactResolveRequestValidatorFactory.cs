/*
 * Creates the validator for incoming artifact resolve requests on the service provider side. It
 * combines the signature and time services held by the factory with a message destination
 * validator that another factory builds from the same options. Create must receive the options for
 * the current scheme, because both the destination validator and the request validator are built
 * from them.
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
    public class SamlArtifactResolveRequestValidatorFactory : ISamlFactory<ISamlArtifactResolveSpRequestValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
        private readonly ILogger<ISamlArtifactResolveSpRequestValidator> logger;
        /// <summary>
        /// Null dependencies are rejected here with ArgumentNullException, so Create can use the
        /// fields without further checks.
        /// </summary>
        public SamlArtifactResolveRequestValidatorFactory(ISamlTimeComparer timeComparer, ISamlSignatureValidationService signatureValidationService, ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory, ILogger<ISamlArtifactResolveSpRequestValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public ISamlArtifactResolveSpRequestValidator Create(SamlSpOptions options)
        {
            // The destination validator factory is called on every call, so each request validator
            // gets its own destination validator built from these options. The signature service
            // is passed before the time comparer, the reverse of this factory's constructor order.
            return new SamlArtifactResolveSpRequestValidator(
                signatureValidationService,
                timeComparer,
                messageDestinationValidatorFactory.Create(options),
                options,
                logger);
        }
    }
}
