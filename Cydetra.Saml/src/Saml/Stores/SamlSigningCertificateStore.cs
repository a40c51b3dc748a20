/*
 * Gets certificates from the key service. The key of the signing credentials must be an X509
 * security key, and its certificate is returned. Validation keys are passed through unchanged.
 */
using System.Security.Cryptography.X509Certificates;

using Microsoft.IdentityModel.Tokens;

using Cydetra.Saml.Exceptions;

using Cydetra.Saml.Services;

namespace Cydetra.Saml.Stores;

/// <summary>
///     Default implementation of ISamlSigningCertificateStore that gets the signing certificates
///     by calling the SAML Key Service.
/// </summary>
public class SamlSigningCertificateStore : ISamlSigningCertificateStore
{
    private readonly ISamlKeyService keyService;

    public SamlSigningCertificateStore(ISamlKeyService keyService)
    {
        this.keyService = keyService ?? throw new ArgumentNullException(nameof(keyService));
    }

    public async Task<X509Certificate2?> GetSigningCertificate()
    {
        var newestSigningCredentials = await keyService.GetSigningCredentials();

        // Missing credentials give null rather than an exception, while a key that is not X509
        // throws SigningKeyException.
        if (newestSigningCredentials != null)
        {
            if (newestSigningCredentials.Key is not X509SecurityKey x509SecurityKey)
            {
                throw new SigningKeyException("Invalid signing key. Must be of type X509SecurityKey");
            }

            return x509SecurityKey.Certificate;
        }

        return null;
    }

    /// <summary>
    /// The task from the key service is returned directly, without awaiting or filtering.
    /// </summary>
    public Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
    {
        return keyService.GetValidationKeys();
    }
}
