/*
 * Builds a validator for single logout responses reaching a service provider. It pairs the shared
 * time comparer, signature validation service and logger with a destination validator made for the
 * same options.
 */
using System;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlSingleLogoutResponseValidatorFactory : ISamlFactory<ISamlSingleLogoutSpResponseValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
        private readonly ILogger<ISamlSingleLogoutSpResponseValidator> logger;

        public SamlSingleLogoutResponseValidatorFactory(
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
            ILogger<ISamlSingleLogoutSpResponseValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// A fresh destination validator is made on each call. Unlike the logout request validator,
        /// no name-ID service or endpoint service is supplied.
        /// </summary>
        public ISamlSingleLogoutSpResponseValidator Create(SamlSpOptions options)
        {
            // Options come before the destination validator here, the reverse of the order used by
            // the logout request validator factory.
            return new SamlSingleLogoutSpResponseValidator(
                this.timeComparer,
                this.signatureValidationService,
                options,
                this.messageDestinationValidatorFactory.Create(options),
                this.logger);
        }
    }
}
