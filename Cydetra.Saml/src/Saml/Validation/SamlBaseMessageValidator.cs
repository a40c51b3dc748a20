/*
 * Defines the shared validation flow for incoming SAML messages as a template that derived classes
 * fill in. Validate checks its arguments, wraps the inputs in an UnvalidatedSamlMessage, and asks
 * the subclass to build a validation context. It then awaits each validator from the subclass in
 * list order, runs the subclass override hook, and turns the context into a result. Errors collect
 * on the shared context rather than stopping the loop, so the override hook sees every finding and
 * can mark some of them as ignored before the result is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

internal abstract class SamlBaseMessageValidator
{
    // ReSharper disable once InconsistentNaming
    private readonly SamlOptions samlOptions;
    private readonly ILogger<SamlBaseMessageValidator> logger;

    /// <summary>
    /// Used only to label log lines.
    /// </summary>
    internal abstract string SamlMessageType { get; }

    internal abstract List<ISamlMessageValidator> GetValidators();
    internal abstract Task<SamlMessageValidationContext> CreateValidationContext(UnvalidatedSamlMessage unvalidatedSamlMessage);
    internal abstract Task OverrideMessageValidation(SamlMessageValidationContext validationContext);

    protected SamlBaseMessageValidator(SamlOptions samlOptions, ILogger<SamlBaseMessageValidator> logger)
    {
        this.samlOptions = samlOptions ?? throw new ArgumentNullException(nameof(samlOptions));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SamlMessageValidationResult> Validate(NameValueCollection parameters, string bindingType, string rawUrl, string entityId, IdentityProvider identityProvider, ClaimsPrincipal subject = null)
    {
        // This log line is written before the arguments are checked, so it appears even for calls
        // that then throw.
        this.logger.LogDebug("Starting " + SamlMessageType + " validation");
        if (parameters is null)
            throw new ArgumentNullException(nameof(parameters));

        if (string.IsNullOrWhiteSpace(bindingType))
            throw new ArgumentNullException(nameof(bindingType));

        if (string.IsNullOrWhiteSpace(rawUrl))
            throw new ArgumentNullException(nameof(rawUrl));

        if (string.IsNullOrWhiteSpace(entityId))
            throw new ArgumentException("Value cannot be null or whitespace.", nameof(entityId));

        if (identityProvider is null)
            throw new ArgumentNullException(nameof(identityProvider));

        var unvalidatedMessage = new UnvalidatedSamlMessage
        {
            SamlOptions = samlOptions,
            BindingType = bindingType,
            EntityId = entityId,
            RawUrl = rawUrl,
            Parameters = parameters,
            Subject = subject
        };

        // The subclass is responsible for decoding; the DecodedRawSamlMessage logged below comes
        // from the context it returns.
        var validationContext = await CreateValidationContext(unvalidatedMessage);

        if (samlOptions.LogSamlMessages)
        {
            logger.LogDebug("Received SAML response:\n" + validationContext.DecodedRawSamlMessage);
        }

        // Validators run one at a time against the same context, and their findings are read back
        // from its error list.
        foreach (var validator in GetValidators())
        {
            await validator.Validate(validationContext);
        }

        // The override runs after all validators, so it can inspect the complete error list and
        // flag entries as ignored.
        await OverrideMessageValidation(validationContext);

        var result = new SamlMessageValidationResult(validationContext);

        // A result counts as an error only if at least one error is not ignored. In that case
        // every error is logged, and ignored ones are tagged.
        if (result.IsError)
        {
            foreach (var error in result.Errors)
            {
                this.logger.LogError(error.Error + ": " + error.ErrorDescription + (error.Ignore ? ": Error set to Ignore" : ""));
            }
        }
        else 
        {
            logger.LogTrace(SamlMessageType + " validation successful");

            // On success, errors that were overridden are still reported as warnings, each naming
            // the validator that raised it.
            var ignored = result.Errors
                .Where(x => x.Ignore).ToList();

            if (ignored.Any())
            {
                this.logger.LogWarning(SamlMessageType + " validation errors overridden");
                ignored.ForEach(x => this.logger.LogWarning(x.Error + " from " + x.Validator.FullName + " ignored"));
            }
        }

        return result;
    }
}
