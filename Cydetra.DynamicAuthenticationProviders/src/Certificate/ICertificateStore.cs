using System.Security.Cryptography;

namespace Cydetra.DynamicAuthenticationProviders.Certificate;

/// <summary>
/// Provides signing certificate.
/// </summary>
internal interface ICertificateStore
{
    /// <summary>
    /// Opens a certificate representing the public key.
    /// </summary>
    RSA GetPublicKey();

    /// <summary>
    /// Opens a certificate representing the private key.
    /// </summary>
    RSA GetPrivateKey();
}
