/*
 * Creates a sign-on response validator for a given SamlSpOptions. It combines services injected
 * once through the constructor with parts built anew on each Create call. The constructor rejects
 * any null dependency, so Create passes its fields on without checks. Each call builds the two
 * parsers, a message validation context factory around them, and a destination validator from the
 * injected factory. It then hands these, together with the shared services, to the validator.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation;

namespace Cydetra.AspNetCore.Authentication.Saml2p.Factories
{
    /// <summary>
    /// Assembles the sign-on response validator with option-bound parsers and destination
    /// validator. Options and the decryption service feed several parts, so those parts work from
    /// the same configuration.
    /// </summary>
    public class SamlSingleSignOnResponseValidatorFactory : ISamlFactory<ISamlSingleSignOnResponseValidator>
    {
        private readonly IDateTimeService dateTimeService;
        private readonly ICustomSamlValidationOverride customSamlValidationOverride;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly ISamlTimeComparer timeComparer;
        private readonly ISamlSignatureValidationService signatureValidationService;
        private readonly ISamlDecryptionService decryptionService;
        /// <summary>
        /// Held as a factory rather than a validator, so that each Create call gets a destination
        /// validator made from the options passed to it.
        /// </summary>
        private readonly ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory;
        private readonly ILogger<ISamlSingleSignOnResponseValidator> logger;

        /// <summary>
        /// Throws ArgumentNullException for the first null argument in the order checked below, not
        /// in parameter order.
        /// </summary>
        public SamlSingleSignOnResponseValidatorFactory(
            IDateTimeService dateTimeService,
            ICustomSamlValidationOverride customSamlValidationOverride,
            IHttpContextAccessor httpContextAccessor,
            ISamlTimeComparer timeComparer,
            ISamlSignatureValidationService signatureValidationService,
            ISamlDecryptionService decryptionService,
            ISamlFactory<ISamlMessageDestinationValidator> messageDestinationValidatorFactory,
            ILogger<ISamlSingleSignOnResponseValidator> logger)
        {
            this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
            this.customSamlValidationOverride = customSamlValidationOverride ?? throw new ArgumentNullException(nameof(customSamlValidationOverride));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
            this.signatureValidationService = signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
            // Checked before decryptionService, so if both are null the exception names
            // messageDestinationValidatorFactory.
            this.messageDestinationValidatorFactory = messageDestinationValidatorFactory ?? throw new ArgumentNullException(nameof(messageDestinationValidatorFactory));
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// options is not checked for null here. It goes as given to both parsers, the destination
        /// validator factory and the validator, so each of them handles a null in its own way.
        /// </summary>
        public ISamlSingleSignOnResponseValidator Create(SamlSpOptions options)
        {
            // The context factory gets two parsers, one for direct responses and one for artifact
            // response wrappers. Both share the decryption service and options, which also go to
            // the validator itself.
            return new SamlSingleSignOnResponseValidator(
                this.dateTimeService,
                this.customSamlValidationOverride,
                new Cydetra.Saml.Validation.Factories.SamlMessageValidationContextFactory(
                    this.httpContextAccessor,
                    new Cydetra.Saml.Validation.Parsers.SamlResponseParser(this.decryptionService, options),
                    new Cydetra.Saml.Validation.Parsers.SamlArtifactResponseWrapperParser(this.decryptionService, options)),
                this.timeComparer,
                this.signatureValidationService,
                this.decryptionService,
                this.messageDestinationValidatorFactory.Create(options),
                options,
                this.logger);
        }
    }
}
