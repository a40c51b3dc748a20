using System.Security.Claims;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Validation.Validators;

/// <summary>
/// Checks that a LogoutRequest names the signed-in user by the claim the NameIDs are issued from.
/// Without a signed-in user the request passes.
/// </summary>
internal class SamlIdpNameIdValidator : SamlBaseNameIdValidator
{
    private readonly string nameIdClaimType;

    public SamlIdpNameIdValidator(ISamlNameIdService nameIdService, string nameIdClaimType, IValidator validator)
        : base(nameIdService, false, validator)
    {
        this.nameIdClaimType = nameIdClaimType ?? throw new ArgumentNullException(nameof(nameIdClaimType));
    }

    protected override Task<Saml2NameIdentifier> GetCurrentUser(ValidatedSamlMessage message)
    {
        var value = message.Subject?.FindFirst(this.nameIdClaimType)?.Value;
        return Task.FromResult(value == null ? null : new Saml2NameIdentifier(value));
    }

    protected override Task<IList<Claim>> GetUserClaims(ValidatedSamlMessage message)
    {
        return Task.FromResult<IList<Claim>>(message.Subject?.Claims.ToList());
    }
}
