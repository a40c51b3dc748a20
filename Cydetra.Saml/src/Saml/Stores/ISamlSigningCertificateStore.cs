using System.Security.Cryptography.X509Certificates;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Stores;

/// <summary>
/// Gives the certificate used for signing and the keys published for validation.
/// </summary>
public interface ISamlSigningCertificateStore
{
    Task<X509Certificate2?> GetSigningCertificate();
    Task<IEnumerable<SamlSecurityKey>> GetValidationKeys();
}
