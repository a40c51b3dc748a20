/*
 * Checks that a message's IssueInstant parses and falls inside an accepted window: not ahead of
 * the clock, and not older than trustLength. Both limits are judged by an ISamlTimeComparer with a
 * fixed tolerance. Validate runs after the base chain succeeds and returns any earlier error as
 * is. It then picks the prefix and user message by message kind and rejects unknown kinds.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class IssueInstantValidator : ValidatorDecorator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly int timeComparisonTolerance;
    private readonly TimeSpan trustLength;

    public IssueInstantValidator(
        ISamlTimeComparer timeComparer,
        int timeComparisonTolerance,
        TimeSpan trustLength,
        IValidator validator)
        : base(validator)
    {
        // A negative tolerance is refused at construction, so the comparer only ever receives
        // values of zero or more.
        if (timeComparisonTolerance < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timeComparisonTolerance));
        }

        this.timeComparer = timeComparer
            ?? throw new ArgumentNullException(nameof(timeComparer));
        this.timeComparisonTolerance = timeComparisonTolerance;
        this.trustLength = trustLength;
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;
        string samlPrefix;
        string invalidMessageUserMessage;

        switch (validatedXmlMessage.Message)
        {
            case SamlRequest _:
                samlPrefix = "SAMLRequest";
                invalidMessageUserMessage = "Invalid SAML Request";
                break;

            case SamlResponse _:
                samlPrefix = "SAMLResponse";
                invalidMessageUserMessage = "Invalid SAML Response";
                break;

            case SamlArtifactResolutionRequest _:
                samlPrefix = "ArtifactResolve";
                invalidMessageUserMessage = "Invalid SAML ArtifactResolve Request";
                break;

            default:
                return Invalid(validatedXmlMessage, "Unsupported SAML Request",
                    "Unable to verify SAML message IssueInstant");
        }

        // A missing, blank or unparsable IssueInstant all produce the same "Invalid ...
        // IssueInstant" error. DateTime.TryParse follows the current culture's parsing rules.
        if (string.IsNullOrWhiteSpace(validatedXmlMessage.Message.IssueInstant) ||
            !DateTime.TryParse(validatedXmlMessage.Message.IssueInstant, out var issueInstant))
        {
            return Invalid(validatedXmlMessage, invalidMessageUserMessage,
                $"Invalid {samlPrefix} IssueInstant");
        }

        if (timeComparer.IsFuture(issueInstant, timeComparisonTolerance))
        {
            return Invalid(validatedXmlMessage, invalidMessageUserMessage, $"{samlPrefix} IssueInstant is in the future");
        }
        
        // The expiry moment is IssueInstant plus trustLength. For example, with a trustLength of
        // five minutes, a message issued at 10:00 is rejected once the comparer reports 10:05 as
        // past under the tolerance.
        if (timeComparer.IsPast(issueInstant.Add(trustLength), timeComparisonTolerance))
        {
            return Invalid(validatedXmlMessage, invalidMessageUserMessage, $"{samlPrefix} IssueInstant too old to trust");
        }

        return new SamlValidationResult(validatedXmlMessage);
    }
}
