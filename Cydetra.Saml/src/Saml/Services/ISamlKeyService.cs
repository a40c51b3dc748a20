using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Services;

/// <summary>
/// Supplies the key used to sign messages and the keys published for validation.
/// </summary>
public interface ISamlKeyService
{
    Task<SigningCredentials> GetSigningCredentials();
    Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();
}
