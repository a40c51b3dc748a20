using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Cydetra.Tests.Saml;

/// <summary>
/// A self-signed RSA certificate with its private key, made for a test and valid from yesterday
/// for thirty days.
/// </summary>
internal static class TestCertificate
{
    public static X509Certificate2 Create(string name)
    {
        using var rsa = RSA.Create(2048);
        return new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }
}
