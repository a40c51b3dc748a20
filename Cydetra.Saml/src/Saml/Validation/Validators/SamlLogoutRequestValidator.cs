/*
 * Parses and checks an incoming logout request after the base chain succeeds. It first refuses an
 * unauthenticated subject when requireAuthenticatedUserForLogoutRequests is set, then builds the
 * request, unwrapping an artifact request wrapper for artifact binding. The request must be of
 * LogoutRequest type and have an ID, an issuer and a name ID. Its optional NotOnOrAfter must not
 * have passed, and it may only give the user logout reason. The parsed request is then stored as
 * Message for later validators.
 */
using System;
using System.Threading.Tasks;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal class SamlLogoutRequestValidator : ValidatorDecorator
{
    private readonly ISamlTimeComparer timeComparer;
    private readonly int timeComparisonTolerance;
    private readonly bool requireAuthenticatedUserForLogoutRequests;

    public SamlLogoutRequestValidator(
        ISamlTimeComparer timeComparer,
        int timeComparisonTolerance,
        bool requireAuthenticatedUserForLogoutRequests,
        IValidator validator)
        : base(validator)
    {
        this.timeComparer = timeComparer
            ?? throw new ArgumentNullException(nameof(timeComparer));
        this.timeComparisonTolerance = timeComparisonTolerance;
        this.requireAuthenticatedUserForLogoutRequests = requireAuthenticatedUserForLogoutRequests;
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var validatedXmlMessage = validation.ValidatedMessage;
        // This check comes before parsing, so an unauthenticated call is refused without reading
        // the message at all.
        if (!validatedXmlMessage.Subject.IsAuthenticated() && requireAuthenticatedUserForLogoutRequests)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", "Logout request received for an incorrect or unauthenticated user");
        }

        var request = default(SamlRequest);
        try
        {
            if (validatedXmlMessage.BindingType == SamlBindingType.Artifact)
            {
                var artifactRequestWrapper = new SamlArtifactRequestWrapper(validatedXmlMessage.DecodedRawSamlMessage);
                // The decoded text is replaced by the inner request XML before any check, and it
                // stays replaced if a later check fails.
                validatedXmlMessage.DecodedRawSamlMessage = artifactRequestWrapper.SamlRequestXml;
                request = artifactRequestWrapper;
            }
            else
            {
                request = new SamlRequest(validatedXmlMessage.DecodedRawSamlMessage);
            }
         }
        catch (Exception ex)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", ex.Message);
        }

        if (request.Type != SamlMessageType.LogoutRequest)
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", "Invalid request type");
        }

        if (string.IsNullOrWhiteSpace(request.Id?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", "SAMLRequest is missing ID");
        }

        if (string.IsNullOrWhiteSpace(request.Issuer?.Id))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", "SAMLRequest is missing issuer");
        }
        
        // NotOnOrAfter is optional. A blank value skips the expiry test, while a value that
        // DateTime.TryParse rejects fails the request.
        if (!string.IsNullOrWhiteSpace(request.NotOnOrAfter))
        {
            if (string.IsNullOrWhiteSpace(request.NotOnOrAfter) ||
                !DateTime.TryParse(
                    request.NotOnOrAfter,
                    out var notOnOrAfter))
            {
                return Invalid(validatedXmlMessage, "Invalid SAML Request", "SAMLRequest has invalid NotOnOrAfter value");
            }

            // For example, a NotOnOrAfter of 10:00 is rejected once the comparer reports 10:00 as
            // past under the configured tolerance. The error shows the value in universal time.
            if (timeComparer.IsPast(notOnOrAfter, timeComparisonTolerance))
            {
                return Invalid(validatedXmlMessage, "Invalid SAML Request", $"SAMLRequest has expired. NotOnOrAfter: {notOnOrAfter.ToUniversalTime()}");
            }
        }

        if (string.IsNullOrWhiteSpace(request.NameId?.Value))
        {
            return Invalid(validatedXmlMessage, "Invalid SAML Request", "SAMLRequest is missing name ID");
        }
        
        // A missing or empty Reason is accepted. Any other value must equal SamlLogoutReasons.User
        // exactly, and otherwise the request is reported as unsupported rather than invalid.
        if (!string.IsNullOrEmpty(request.Reason) &&
            request.Reason != SamlLogoutReasons.User)
        {
            return Invalid(
                validatedXmlMessage,
                "Unsupported SAML Request",
                "Only user requested logout supported",
                $"Unsupported logout reason '{request.Reason}'. Only '{SamlLogoutReasons.User}' is supported");
        }

        validatedXmlMessage.Message = request;

        return new SamlValidationResult(validatedXmlMessage);
    }
}
