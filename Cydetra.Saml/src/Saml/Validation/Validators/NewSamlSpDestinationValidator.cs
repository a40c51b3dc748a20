/*
 * Checks that a SAML message was addressed to this service provider. SamlSpDestinationValidator
 * wraps another validator and runs the destination check only on a successful result, and the
 * check's outcome then replaces that result. NewSamlSpDestinationValidator compares the message
 * Destination with the expected endpoint and adds an error to the context when they differ.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;

internal class SamlSpDestinationValidator : ValidatorDecorator
{
    private readonly ISamlMessageDestinationValidator messageDestinationValidator;

    public SamlSpDestinationValidator(ISamlMessageDestinationValidator messageDestinationValidator, IValidator validator) : base(validator)
    {
        this.messageDestinationValidator = messageDestinationValidator ?? throw new ArgumentNullException(nameof(messageDestinationValidator));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        // The wrapped validator runs first, and an error from it returns at once, so the
        // destination check never sees a message that already failed.
        var result = await base.Validate();
        if (result.IsError)
        {
            return result;
        }

        return await messageDestinationValidator.Validate(result.ValidatedMessage);
    }
}

internal class NewSamlSpDestinationValidator : ISamlMessageValidator
{
    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        if (validationContext == null)
        {
            throw new ArgumentNullException(nameof(validationContext));
        }

        if (validationContext.SamlOptions is not SamlSpOptions spOptions)
        {
            throw new ArgumentException("Saml Options not of Type SamlSpOptions");
        }

        // Only responses are supported; their expected destination is the assertion consumer
        // endpoint built from the current request. Every other message type throws
        // NotImplementedException, even when it carries no destination.
        var expectedDestination = validationContext.SamlMessage.Type switch
        {
            "Response" => spOptions.GetSamlSpAcsEndpoint(validationContext.HttpContext),
            "LogoutResponse" => throw new NotImplementedException(),
            "LogoutRequest" => throw new NotImplementedException(),
            "ArtifactResolve" => throw new NotImplementedException(),
            _ => throw new NotImplementedException(),
        };

        // The destination is checked when the options require it or when the message carries one.
        // If it is required but absent, null is compared with the expected value and fails unless
        // that value is also null.
        if (spOptions.RequireSamlMessageDestination || validationContext.SamlMessage.Destination != null)
        {
            var receivedDestinationUrl = validationContext.SamlMessage.Destination?.OriginalString;
            // The ordinal comparison of the original string is exact, so a trailing slash or a
            // difference in letter case counts as a mismatch.
            if (!string.Equals(receivedDestinationUrl, expectedDestination, StringComparison.Ordinal))
            {
                SamlMessageValidationError error = validationContext.SamlMessage.Type switch
                {
                    "Response" => new InvalidAssertionConsumerEndpoint(typeof(NewSamlSpDestinationValidator), spOptions.EntityId, receivedDestinationUrl, expectedDestination),
                    "LogoutResponse" => throw new NotImplementedException(),
                    "LogoutRequest" => throw new NotImplementedException(),
                    "ArtifactResolve" => throw new NotImplementedException(),
                    _ => throw new NotImplementedException()
                };
                validationContext.AddError(error);
            }
        }

        return Task.CompletedTask;
    }
}
