/*
 * Base class for validators that compare a SAML request's name ID with the user currently signed
 * in. Derived classes supply GetCurrentUser and GetUserClaims. Validate calls them only after the
 * base chain succeeds and the message already holds a parsed SamlRequest; that request must have
 * been set by an earlier validator, or a ValidatorException is thrown. When
 * requireAuthenticatedUser is false, a missing or failing current-user lookup is tolerated and the
 * name ID comparison is skipped.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Microsoft.IdentityModel.Tokens.Saml2;

// ReSharper disable once CheckNamespace
namespace Cydetra.Saml.Validation.Validators;

internal abstract class SamlBaseNameIdValidator : ValidatorDecorator
{
    private readonly ISamlNameIdService nameIdService;
    private readonly bool requireAuthenticatedUser;

    protected abstract Task<Saml2NameIdentifier> GetCurrentUser(ValidatedSamlMessage message);
    protected abstract Task<IList<Claim>> GetUserClaims(ValidatedSamlMessage message);

    protected SamlBaseNameIdValidator(
        ISamlNameIdService nameIdService,
        bool requireAuthenticatedUser,
        IValidator validator) : base(validator)
    {
        this.nameIdService = nameIdService
                             ?? throw new ArgumentNullException(nameof(nameIdService));
        this.requireAuthenticatedUser = requireAuthenticatedUser;
    }

    public override async Task<SamlValidationResult> Validate()
    {
        var validation = await base.Validate();
        if (validation.IsError)
        {
            return validation;
        }

        var message = validation.ValidatedMessage;

        if (message.Message is not SamlRequest request)
        {
            throw new ValidatorException();
        }

        if (string.IsNullOrWhiteSpace(request.NameId?.Value))
        {
            return Invalid(
                message,
                "Invalid SAML Request",
                "SAMLRequest is missing name ID.");
        }

        Saml2NameIdentifier currentSubject = null;
        try
        {
            currentSubject = await GetCurrentUser(message);
        }
        catch (Exception ex)
        {
            if (requireAuthenticatedUser)
            {
                return Invalid(
                    message,
                    "Invalid SAML Request",
                    $"Failed to find current user\n{ex}");
            }
        }

        if (currentSubject == null && requireAuthenticatedUser)
        {
            return Invalid(
                message,
                "Invalid SAML Request",
                "SAMLRequest received but no user authenticated");
        }

        if (currentSubject != null)
        {
            var requestUserClaims = await GetUserClaims(message);

            if (requestUserClaims == null)
            {
                return Invalid(
                    message,
                    "Invalid SAML Request",
                    "Failed to find user claims");
            }

            // How claims and the optional format affect the match is left to ISamlNameIdService.
            // Null is passed as the format when the request names none.
            if (!nameIdService.IsCurrentUser(
                    currentSubject.Value,
                    request.NameId.Value,
                    requestUserClaims,
                    request.NameId.Format?.ToString()))
            {
                return Invalid(
                    message,
                    "Invalid SAML Request",
                    "SAMLRequest made for a user not currently signed in",
                    $"Requested logout for user: '{request.NameId.Value}'. Currently logged in user: '{currentSubject.Value}'");
            }
        }

        // On success, the incoming result object is returned unchanged instead of a new one.
        return validation;
    }
}
