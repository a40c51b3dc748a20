using Microsoft.IdentityModel.Tokens;

namespace Cydetra.Saml.Services;

/// <summary>
/// Base of key services that take the host's key material. SAML signs with certificates, so only
/// X.509 keys with an RSA algorithm can become SAML keys.
/// </summary>
public abstract class SamlBaseKeyService : ISamlKeyService
{
    private static readonly IReadOnlyDictionary<string, string> SignatureMethods = new Dictionary<string, string>
    {
        [SecurityAlgorithms.RsaSha256] = SecurityAlgorithms.RsaSha256Signature,
        [SecurityAlgorithms.RsaSha384] = SecurityAlgorithms.RsaSha384Signature,
        [SecurityAlgorithms.RsaSha512] = SecurityAlgorithms.RsaSha512Signature
    };

    public Task<SigningCredentials> GetSigningCredentials()
    {
        return this.GetSigningCredentialsFromKeyStore();
    }

    public abstract Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();

    protected abstract Task<SigningCredentials> GetSigningCredentialsFromKeyStore();

    /// <summary>
    /// Null when the key is not an X.509 key or the algorithm is not an RSA signature algorithm.
    /// </summary>
    protected SamlSecurityKey CreateSamlSecurityKey(SecurityKey key, string signingAlgorithm)
    {
        if (key is not X509SecurityKey || string.IsNullOrWhiteSpace(signingAlgorithm))
        {
            return null;
        }

        return SignatureMethods.TryGetValue(signingAlgorithm, out var signatureMethod) ? new SamlSecurityKey(key, signatureMethod) : null;
    }
}
