/*
 * Checks an already parsed SAML response assertion against a validation context. It adds errors to
 * the context instead of returning at the first failure, so one call can report several problems.
 * Only missing assertion XML ends the checks early. The checks cover subject confirmation
 * InResponseTo and time bounds, audience, the assertion's time window and the signature
 * requirement. Current UTC time comes from the date-time service. Before bounds are widened by
 * MessageTrustLength plus the tolerance in minutes, while after bounds are widened by the
 * tolerance alone.
 */
using System.Linq;
using System.Threading.Tasks;

using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;

using System;

internal class NewAssertionValidator : ISamlMessageValidator
{
    private readonly IDateTimeService dateTimeService;
    private readonly ISamlDecryptionService decryptionService;

    public NewAssertionValidator(
        IDateTimeService dateTimeService,
        ISamlDecryptionService samlDecryptionService)
    {
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(
            nameof(dateTimeService));
        this.decryptionService = samlDecryptionService ?? throw new ArgumentNullException(
            nameof(samlDecryptionService));
    }

    public Task Validate(ISamlMessageValidationContext validationContext)
    {
        // A wrong options or message type is treated as a usage error and throws, not recorded as
        // a validation error.
        if (validationContext.SamlOptions is not SamlSpOptions options)
        {
            throw new ArgumentException("SAML Options not of Type " + nameof(SamlSpOptions));
        }

        if (validationContext.SamlMessage is not SamlResponse response)
        {
            throw new ArgumentException("SAML Message is not " + nameof(SamlResponse));
        }

        if (response.AssertionXml == null)
        {
            var error = new AssertionXmlMissing(typeof(NewAssertionValidator), validationContext.EntityId);
            validationContext.AddError(error);
            return Task.CompletedTask;
        }

        if (response.Assertion.Subject is not null)
        {
            foreach (var confirmation in response.Assertion.Subject.SubjectConfirmations)
            {
                if (confirmation.SubjectConfirmationData is not null)
                {
                    if (response.InResponseTo is not null)
                    {
                        // This records an error but does not stop the loop, so each mismatched
                        // confirmation adds its own error.
                        if (response.InResponseTo.Value != confirmation.SubjectConfirmationData
                            .InResponseTo?.Value)
                        {
                            var error = new AssertionInResponseToInvalid(typeof(NewAssertionValidator),
                                validationContext.EntityId,
                                confirmation.SubjectConfirmationData.InResponseTo?.Value);
                            validationContext.AddError(error);
                        }
                    }
                    else if (response.InResponseTo is null
                             && confirmation.SubjectConfirmationData.InResponseTo is not null)
                    {
                        var error = new ResponseInResponseToMissing(
                            typeof(NewAssertionValidator),
                            validationContext.EntityId);
                        validationContext.AddError(error);
                    }

                    if (confirmation.SubjectConfirmationData.NotBefore.HasValue)
                    {
                        var notBefore = confirmation.SubjectConfirmationData.NotBefore.Value
                            .ToUniversalTime();

                        // The allowed start is moved earlier by MessageTrustLength plus the
                        // tolerance. For example, NotBefore 10:00 with a trust length of 5 minutes
                        // and a tolerance of 2 gives 09:53. A current time of 09:52 fails, and
                        // 09:53 passes.
                        var approximateNotBefore = notBefore.Add(
                            -options.MessageTrustLength.Add(
                                TimeSpan.FromMinutes(options.TimeComparisonTolerance)));

                        if (dateTimeService.GetCurrentUtcDateTime() < approximateNotBefore)
                        {
                            var error = new AssertionSubjectNotBefore(typeof(NewAssertionValidator),
                                validationContext.EntityId, notBefore);
                            validationContext.AddError(error);
                        }
                    }

                    if (confirmation.SubjectConfirmationData.NotOnOrAfter.HasValue)
                    {
                        var notOnOrAfter = confirmation.SubjectConfirmationData.NotOnOrAfter.Value
                            .ToUniversalTime();

                        // Expiry is only extended by the tolerance. NotOnOrAfter 10:00 with a
                        // tolerance of 2 fails from 10:02 onward, including 10:02 itself, because
                        // the comparison is >=.
                        var approximateExpiry = notOnOrAfter.Add(
                            TimeSpan.FromMinutes(options.TimeComparisonTolerance));

                        if (dateTimeService.GetCurrentUtcDateTime() >= approximateExpiry)
                        {
                            var error = new AssertionSubjectNotOnOrAfter(typeof(NewAssertionValidator),
                                validationContext.EntityId,
                                confirmation.SubjectConfirmationData.NotOnOrAfter.Value);
                            validationContext.AddError(error);
                        }
                    }
                }
            }
        }

        // An assertion with no restrictions passes. Otherwise, one matching audience in any
        // restriction is enough.
        if (response.Assertion.Conditions?.AudienceRestrictions is not null &&
            response.Assertion.Conditions.AudienceRestrictions.Any() &&
            !response.Assertion.Conditions.AudienceRestrictions.Any(
                x => x.Audiences.Any(y => y.ToString() == validationContext.EntityId)))
        {
            var error = new AssertionAudienceInvalid(typeof(NewAssertionValidator),
                validationContext.EntityId, response.Assertion.Conditions.AudienceRestrictions);
            validationContext.AddError(error);
        }

        if (response.Assertion.Conditions?.NotBefore.HasValue == true)
        {
            var notBefore = response.Assertion.Conditions.NotBefore.Value.ToUniversalTime();

            var approximateNotBefore = notBefore.Add(
                -options.MessageTrustLength.Add(
                    TimeSpan.FromMinutes(options.TimeComparisonTolerance)));

            if (dateTimeService.GetCurrentUtcDateTime() < approximateNotBefore)
            {
                // The error gets the original NotBefore wrapped in a DateTimeOffset, not the
                // UTC-converted value used in the comparison.
                var error = new AssertionNotBefore(typeof(NewAssertionValidator),
                    validationContext.EntityId,
                    new DateTimeOffset(response.Assertion.Conditions.NotBefore.Value));
                validationContext.AddError(error);
            }
        }

        if (response.Assertion.Conditions?.NotOnOrAfter.HasValue == true)
        {
            var notOnOrAfter = response.Assertion.Conditions.NotOnOrAfter.Value.ToUniversalTime();

            var approximateExpiry = notOnOrAfter.Add(
                TimeSpan.FromMinutes(options.TimeComparisonTolerance));

            if (dateTimeService.GetCurrentUtcDateTime() >= approximateExpiry)
            {
                var error = new AssertionNotOnOrAfter(typeof(NewAssertionValidator),
                    validationContext.EntityId,
                    response.Assertion.Conditions.NotOnOrAfter.Value);
                validationContext.AddError(error);
            }
        }

        if (options.WantAssertionsSigned && response.Assertion.Signature is null)
        {
            var error = new AssertionNotSigned(typeof(NewAssertionValidator),
                validationContext.EntityId);
            validationContext.AddError(error);
        }

        return Task.CompletedTask;
    }
}
