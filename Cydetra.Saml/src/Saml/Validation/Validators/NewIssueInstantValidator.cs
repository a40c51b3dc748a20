/*
 * Records IssueInstant problems on a validation context instead of returning a result. A missing
 * value, an unparsable value, one older than the trust length or one ahead of the clock each add a
 * typed error, and at most one error is added per call. The tolerance and trust length are read
 * from the context's SamlOptions on every call, and the current time comes from IDateTimeService.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class NewIssueInstantValidator
    : ISamlMessageValidator
{
    private readonly IDateTimeService dateTimeService;

    public NewIssueInstantValidator(IDateTimeService dateTimeService)
    {
        this.dateTimeService = dateTimeService
                               ?? throw new ArgumentNullException(nameof(dateTimeService));
    }
    /// <summary>
    /// Adds an error when the message IssueInstant is missing, cannot be parsed, is older than the message trust length
    /// or lies in the future.
    /// A tolerance is added to account for 'clock skew'.
    /// </summary>
    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        // Checked on each call because the options come from the context. A negative value throws
        // instead of adding an error.
        if (validationContext.SamlOptions.TimeComparisonTolerance < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(ISamlMessageValidationContext.SamlOptions.TimeComparisonTolerance));
        }

        if (string.IsNullOrWhiteSpace(validationContext.SamlMessage.IssueInstant))
        {
            var error = new IssueInstantMissing(GetType(), validationContext.EntityId);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        if (!DateTimeOffset.TryParse(
            validationContext.SamlMessage.IssueInstant,
            out var messageIssueInstant))
        {
            var error = new IssueInstantInvalid(
                GetType(),
                validationContext.EntityId,
                validationContext.SamlMessage.IssueInstant);

            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        var now = dateTimeService.GetCurrentUtcDateTime();
        // The difference is positive when the issue instant lies before now. The parsed offset is
        // applied by converting the instant to universal time before subtracting.
        var timeDifference = now - messageIssueInstant.ToUniversalTime();
        var timeComparisonTolerance = validationContext.SamlOptions.TimeComparisonTolerance;
        var messagetrustLength = validationContext.SamlOptions.MessageTrustLength;
        // Example with a trust length of 5 minutes and a tolerance of 30: a message issued 6
        // minutes ago gives 360 s, which exceeds 330 s, so IssueInstantPast is added. A message 20
        // s ahead gives a duration of 20 s, which is within 30 s, so it passes. A message 45 s
        // ahead adds IssueInstantFuture. A difference of exactly zero takes the else branch and
        // passes.
        if (timeDifference.TotalSeconds > 0)
        {
            //wait for the tolerance + a time doubt to compare the IssueInstant
            if (timeDifference > messagetrustLength + TimeSpan.FromSeconds(timeComparisonTolerance))
            {
                var error = new IssueInstantPast(
                    GetType(),
                    validationContext.EntityId,
                    now,
                    timeComparisonTolerance,
                    messagetrustLength,
                    messageIssueInstant);
                validationContext.AddError(error);
            }
        }
        else if (timeDifference.Duration() > TimeSpan.FromSeconds(timeComparisonTolerance))
        {
            var error = new IssueInstantFuture(
                GetType(),
                validationContext.EntityId,
                now,
                timeComparisonTolerance,
                messageIssueInstant);

            validationContext.AddError(error);
        }

        return Task.CompletedTask;
    }
}
