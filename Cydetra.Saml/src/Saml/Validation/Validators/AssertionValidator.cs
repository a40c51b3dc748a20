/*
 * Turns the already-checked SAML response's assertion XML into a SAML2 token and checks it,
 * stopping at the first failed check. It does nothing unless the inner validator passes. The token
 * handler gets the decryption service and the encryption certificate. The parsed assertion and a
 * claims identity built from it are stored on the response. Then the code checks subject
 * confirmations, audience and assertion time window, in that order. It may add a session index
 * claim and attach the identity to the message's principal. The signature requirement is checked
 * last.
 */
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.TokenHandling;

namespace Cydetra.Saml.Validation.Validators;

using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

using Microsoft.IdentityModel.Tokens.Saml2;

internal class AssertionValidator : ValidatorDecorator
{
    /// <summary>
    /// These three fields are checked for null in the constructor, so Validate can use them without
    /// further checks.
    /// </summary>
    private readonly ISamlDecryptionService decryptionService;
    private readonly ISamlTimeComparer timeComparer;
    private readonly SamlSpOptions options;

    public AssertionValidator(ISamlTimeComparer timeComparer, ISamlDecryptionService decryptionService, SamlSpOptions options, IValidator validator)
        : base(validator)

    {
        this.timeComparer = timeComparer ?? throw new ArgumentNullException(nameof(timeComparer));
        this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public override async Task<SamlValidationResult> Validate()
    {
        // The inner validator's result is reused, and an error from it is returned unchanged. This
        // keeps this layer from working on a message that earlier checks rejected.
        var result = await base.Validate();
        if (result.IsError)
        {
            return result;
        }

        var message = result.ValidatedMessage;

        // Only a SamlResponse is accepted. Any other message type throws instead of giving an
        // Invalid result, because it means the validator was used for the wrong message kind.
        if (message.Message is not SamlResponse response)
        {
            throw new ValidatorException();
        }

        if (response.AssertionXml == null)
        {
            return Invalid(message,
                "Invalid SAML Response",
                "Cannot parse SAMLResponse assertions");
        }

        var tokenHandler = new SamlSecurityTokenHandler(this.decryptionService, this.options, this.options.EncryptionCertificate);
        Saml2SecurityToken? token;
        try
        {
            // If ReadToken returns a token of another type, the `as` cast gives null, which is
            // handled below. Any exception while reading becomes an Invalid result that records
            // the exception type and message.
            token = tokenHandler.ReadToken(response.AssertionXml.OuterXml) as Saml2SecurityToken;
        }
        catch (Exception e)
        {
            return Invalid(message,
                "Invalid SAML Response",
                $"Failed to parse and validate SAMLResponse assertions. Exception: {e.GetType()}, Message: {e.Message}");
        }

        if (token == null)
        {
            return Invalid(message,
                "Invalid SAML Response",
                $"Failed to parse and validate SAMLResponse assertions.");
        }

        response.Assertion = token.Assertion;
        // The identity is built from the token before the null check on the assertion, using the
        // token's issuer and a newly constructed default third argument.
        response.Identity = tokenHandler.CreateClaimsIdentity(token, token.Issuer, new());

        if (response.Assertion == null)
        {
            return Invalid(message,
                "Invalid SAML Response",
                "Failed to parse SAMLResponse assertions");
        }

        if (response.Assertion.Subject != null)
        {
            // Every confirmation that has SubjectConfirmationData is checked, and the first one
            // that fails ends validation. Confirmations without data are skipped.
            foreach (var confirmation in response.Assertion.Subject.SubjectConfirmations)
            {
                if (confirmation.SubjectConfirmationData != null)
                {
                    if (response.InResponseTo != null)
                    {
                        // The values must match exactly. A confirmation with no InResponseTo gives
                        // null here, so it fails whenever the response has an InResponseTo.
                        if (response.InResponseTo.Value != confirmation.SubjectConfirmationData.InResponseTo?.Value)
                        {
                            return Invalid(message, "Invalid SAML Response", "SAMLResponse assertion contained incorrect InResponseTo value",
                            $"Received assertion InResponseTo value: '{confirmation.SubjectConfirmationData.InResponseTo?.Value}'. Expected: '{response.InResponseTo.Value}'");
                        }
                    }
                    else if (response.InResponseTo == null && confirmation.SubjectConfirmationData.InResponseTo != null)
                    {
                        return Invalid(message, "Invalid SAML Response", "SAMLResponse assertion contains InResponseTo value but message does not");
                    }

                    // Both subject time bounds are optional. Each one goes through the time
                    // comparer with the configured tolerance, so how much clock slack is allowed
                    // depends on that comparer.
                    if (confirmation.SubjectConfirmationData.NotBefore.HasValue && this.timeComparer.IsFuture(confirmation.SubjectConfirmationData.NotBefore.Value, this.options.TimeComparisonTolerance))
                    {
                        return Invalid(message, "Invalid SAML Response", $"SAMLResponse Subject should not be used before {confirmation.SubjectConfirmationData.NotBefore.Value.ToUniversalTime()}");
                    }

                    if (confirmation.SubjectConfirmationData.NotOnOrAfter.HasValue && this.timeComparer.IsPast(confirmation.SubjectConfirmationData.NotOnOrAfter.Value, this.options.TimeComparisonTolerance))
                    {
                        return Invalid(message, "Invalid SAML Response", $"SAMLResponse Subject has expired. NotOnOrAfter: {confirmation.SubjectConfirmationData.NotOnOrAfter.Value.ToUniversalTime()}");
                    }
                }
            }
        }

        // The audience check only applies when at least one audience restriction exists. It passes
        // if any audience in any restriction equals the message's EntityId as a string. For
        // example, with restrictions [A] and [B, C] and EntityId C, it passes.
        if (response.Assertion.Conditions?.AudienceRestrictions != null
            && response.Assertion.Conditions.AudienceRestrictions.Any()
            && !response.Assertion.Conditions.AudienceRestrictions.Any(x => x.Audiences.Any(y => y.ToString() == message.EntityId)))
        {
            return Invalid(message, "Invalid SAML Response", "SAMLResponse contains incorrect audience restriction",
                    $"Expected audience restriction '{message.EntityId}'");
        }

        // If Conditions is null, the `?.` chain gives null, `== true` is false, and the check is
        // skipped. The same holds for NotOnOrAfter below.
        if (response.Assertion.Conditions?.NotBefore.HasValue == true && this.timeComparer.IsFuture(response.Assertion.Conditions.NotBefore.Value, this.options.TimeComparisonTolerance))
        {
            return Invalid(message, "Invalid SAML Response", $"SAMLResponse Assertion should not be used before {response.Assertion.Conditions.NotBefore.Value.ToUniversalTime()}");
        }

        if (response.Assertion.Conditions?.NotOnOrAfter.HasValue == true && this.timeComparer.IsPast(response.Assertion.Conditions.NotOnOrAfter.Value, this.options.TimeComparisonTolerance))
        {
            return Invalid(message, "Invalid SAML Response", $"SAMLResponse Assertion has expired. NotOnOrAfter: {response.Assertion.Conditions.NotOnOrAfter.Value.ToUniversalTime()}");
        }

        // The session index comes from the first authentication statement only. When there is
        // none, or it carries no session index, no claim is added.
        if (!string.IsNullOrWhiteSpace(this.options.IdPSessionIndexClaimType))
        {
            var statement = response.Assertion.Statements.OfType<Saml2AuthenticationStatement>().FirstOrDefault();

            if (statement?.SessionIndex != null)
            {
                response.Identity.AddClaim(new Claim(this.options.IdPSessionIndexClaimType, statement.SessionIndex));
            }
        }

        // A message with no principal gets a new one wrapping this identity. An existing principal
        // has the identity added as an extra identity.
        if (message.Subject == null)
        {
            message.Subject = new ClaimsPrincipal(response.Identity);
        }
        else
        {
            message.Subject?.AddIdentity(response.Identity);
        }

        // A signature is only required when WantAssertionsSigned is set.
        if (this.options.WantAssertionsSigned && response.Assertion.Signature == null)
        {
            return Invalid(message,
                "Invalid SAML Response",
                "SAMLResponse Assertion is not signed, but WantAssertionsSigned is set to true");
        }

        return new SamlValidationResult(message);
    }
}
