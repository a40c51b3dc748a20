/*
 * Resolves the current user for name ID checks from the configured sign-out scheme and name ID
 * claim type, and supplies no extra claims.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators;

internal class SamlSpNameIdValidator(ISamlNameIdService nameIdService, SamlSpOptions samlOptions, IValidator validator)
    : SamlBaseNameIdValidator(nameIdService, samlOptions.RequireAuthenticatedUserForLogoutRequests, validator)
{
    private readonly ISamlNameIdService nameIdService = nameIdService;
    private readonly SamlSpOptions samlOptions = samlOptions;

    /// <summary>
    /// The message is not used here; the user depends only on the options.
    /// </summary>
    protected override Task<Saml2NameIdentifier> GetCurrentUser(ValidatedSamlMessage message)
        => nameIdService.GetCurrentUser(this.samlOptions.SignOutScheme, this.samlOptions.NameIdClaimType);

    /// <summary>
    /// Ignores the message and returns a new empty list on each call.
    /// </summary>
    protected override Task<IList<Claim>> GetUserClaims(ValidatedSamlMessage message)
        => Task.FromResult<IList<Claim>>(new List<Claim>());
}
