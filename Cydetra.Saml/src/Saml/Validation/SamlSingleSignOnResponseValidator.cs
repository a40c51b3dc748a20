/*
 * Validates a SAML single sign-on response at the service provider by collecting errors on a
 * shared validation context instead of chaining decorators. The raw inputs are wrapped in an
 * UnvalidatedSamlMessage, and the context factory builds a context from it. Every validator from
 * GetMessageValidators then runs against that one context, followed by the custom override hook.
 * SamlMessageValidationResult summarises the context, its errors are logged, and they are joined
 * into a single SamlValidationResult that is returned rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Validators;

namespace Cydetra.Saml.Validation;

public class SamlSingleSignOnResponseValidator : ISamlSingleSignOnResponseValidator
{
    private readonly IDateTimeService dateTimeService;
    private readonly ICustomSamlValidationOverride customSamlValidationOverride;
    private readonly ISamlMessageValidationContextFactory validationContextFactory;
    private readonly ISamlTimeComparer timeComparer;
    private readonly ISamlSignatureValidationService signatureValidationService;
    private readonly ISamlDecryptionService samlDecryptionService;
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;
    private readonly SamlSpOptions samlOptions;
    private readonly ILogger<ISamlSingleSignOnResponseValidator> logger;

    public SamlSingleSignOnResponseValidator(
        IDateTimeService dateTimeService,
        ICustomSamlValidationOverride customSamlValidationOverride,
        ISamlMessageValidationContextFactory validationContextFactory,
        ISamlTimeComparer timeComparer,
        ISamlSignatureValidationService signatureValidationService,
        ISamlDecryptionService samlDecryptionService,
        ISamlMessageDestinationValidator messageDestinationValidator,
        SamlSpOptions samlOptions,
        ILogger<ISamlSingleSignOnResponseValidator> logger)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.customSamlValidationOverride =
            customSamlValidationOverride ?? throw new ArgumentNullException(nameof(customSamlValidationOverride));
        this.validationContextFactory =
            validationContextFactory ?? throw new ArgumentNullException(nameof(validationContextFactory));
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.signatureValidationService =
            signatureValidationService ?? throw new ArgumentNullException(nameof(signatureValidationService));
        this.messageDestinationValidator = messageDestinationValidator ??
                                           throw new ArgumentNullException(nameof(messageDestinationValidator));
        this.samlDecryptionService =
            samlDecryptionService ?? throw new ArgumentNullException(nameof(samlDecryptionService));
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// entityId is the only argument that raises ArgumentException instead of ArgumentNullException
    /// when it is blank. subject may be null.
    /// </summary>
    public async Task<SamlValidationResult> Validate(
        System.Collections.Specialized.NameValueCollection parameters, 
        string bindingType,
        string rawUrl, 
        string entityId, 
        IdentityProvider identityProvider, 
        ClaimsPrincipal subject = null)
    {
        logger.LogDebug("Starting SAML SSO response validation");

        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        if (string.IsNullOrWhiteSpace(bindingType))
        {
            throw new ArgumentNullException(nameof(bindingType));
        }

        if (string.IsNullOrWhiteSpace(rawUrl))
        {
            throw new ArgumentNullException(nameof(rawUrl));
        }

        if (string.IsNullOrWhiteSpace(entityId))
        {
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));
        }

        if (identityProvider == null)
        {
            throw new ArgumentNullException(nameof(identityProvider));
        }        
        
        // The options are attached to the message. NewAssertionAuthStatementValidator later
        // expects the context's SamlOptions to be a SamlSpOptions and throws otherwise.
        var message = new UnvalidatedSamlMessage
        {
            BindingType = bindingType,
            EntityId = entityId,
            RawUrl = rawUrl,
            Parameters = parameters,
            Subject = subject,
            IdentityProvider = identityProvider,
            SamlOptions = samlOptions
        };

        ISamlMessageValidationContext validationContext =
            await this.validationContextFactory.CreateResponseValidationContext(message);

        // The decoded message is logged before any validator runs, so invalid responses are
        // recorded too when LogSamlMessages is on.
        if (this.samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Received SAML response:\n" + validationContext.DecodedRawSamlMessage);
        }

        List<ISamlMessageValidator> validators = GetMessageValidators();
        
        // The loop has no early exit. Validators that report problems through AddError, as
        // NewAssertionAuthStatementValidator does, let the rest still run, so one response can
        // gather errors from several validators.
        foreach (var validator in validators)
        {
            await validator.Validate(validationContext);
        }
        
        // The custom override receives the context only after every built-in validator has run, so
        // it sees all the errors they recorded.
        await this.customSamlValidationOverride.ValidateSamlSSOResponse(validationContext);

        SamlMessageValidationResult validationResult = new SamlMessageValidationResult(validationContext);

        if (validationResult.IsError)
        {
            // Each error is logged on its own line, with a suffix when its Ignore flag is set.
            foreach (var error in validationResult.Errors)
            {
                logger.LogError(
                    $"{error.Error}: {error.ErrorDescription}{(error.Ignore ? ": Error set to Ignore" : "")}");
            }
        }
        else
        {
            logger.LogTrace("SAML SSO response validation successful");
            
            // A successful result may still carry errors. Those flagged Ignore are logged as
            // warnings that name the validator type that raised each one.
            var ignoredErrors = validationResult.Errors.Where(x => x.Ignore).ToList();
            if (ignoredErrors.Any())
            {
                logger.LogWarning("SAML SSO response validation errors overridden");
                ignoredErrors.ForEach(
                    x => logger.LogWarning($"{x.Error} from {x.Validator.FullName} ignored"));
            }
        }
        
        if (validationResult.IsError)
        {
            // Every error in the list, ignored ones included, becomes an Error:Description line.
            // For example, errors A with x and B with y give A:x and B:y separated by a newline.
            var error = string.Join("\n",
                validationResult.Errors.Select(x => x.Error + ":" + x.ErrorDescription));
            return new SamlValidationResult(validationResult.ValidatedMessage, error);
        }
        else
        {
            return new SamlValidationResult(validationResult.ValidatedMessage);
        }
    }

    /// <summary>
    /// The method is internal and virtual, so the list can be replaced within the assembly. The
    /// validators run in list order on one context: the encrypted-assertion validator comes before
    /// the assertion and authentication-statement validators, and the signature check runs last.
    /// </summary>
    internal virtual List<ISamlMessageValidator> GetMessageValidators()
    {
        return new List<ISamlMessageValidator>
        {
            new NewSamlSpDestinationValidator(),
            new NewIssueInstantValidator(dateTimeService),
            new NewEncryptedAssertionValidator(this.samlDecryptionService),
            new NewAssertionValidator(this.dateTimeService, this.samlDecryptionService),
            new NewAssertionAuthStatementValidator(),
            new NewIdentityProviderValidator(),
            new NewSamlResponseSignatureValidator(this.signatureValidationService)
        };
    }
}
