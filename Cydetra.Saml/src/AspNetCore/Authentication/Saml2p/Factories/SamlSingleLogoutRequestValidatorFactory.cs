/*
 * Builds a validator for single logout requests that arrive at a service provider, one per options
 * set. Create combines the shared constructor services with a name-ID service over the current
 * HTTP context and with a destination validator that another factory makes for the same options.
 * The outer validator and its destination check therefore see one configuration.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    public class SamlSingleLogoutRequestValidatorFactory : ISamlFactory<ISamlSingleLogoutSpRequestValidator>
    {
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// A factory is held instead of a validator because the destination validator depends on
        /// the options, which are only known when Create runs.
        /// </summary>
        private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
        private readonly ISamlEndpointService endpointService;
        private readonly ILogger<ISamlSingleLogoutSpRequestValidator> logger;

        public SamlSingleLogoutRequestValidatorFactory(
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            ISamlEndpointService endpointService,
            IHttpContextAccessor httpContextAccessor,
            ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
            ILogger<ISamlSingleLogoutSpRequestValidator> logger)
        {
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Each call makes a new destination validator and name-ID service. Only the constructor
        /// services are shared between the validators returned.
        /// </summary>
        public ISamlSingleLogoutSpRequestValidator Create(SamlSpOptions options)
        {
            return new SamlSingleLogoutSpRequestValidator(
                this.timeComparer,
                this.signatureValidationService,
                new SamlNameIdService(this.httpContextAccessor),
                this.endpointService,
                this.messageDestinationValidatorFactory.Create(options),
                options,
                this.logger);
        }
    }
}
