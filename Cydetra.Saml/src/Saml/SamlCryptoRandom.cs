using System.Security.Cryptography;

namespace Cydetra.Saml;

/// <summary>
/// Random bytes from the system's cryptographic generator, for relay states and artifacts.
/// </summary>
public static class SamlCryptoRandom
{
    public static byte[] CreateRandomBytes(int length)
    {
        return RandomNumberGenerator.GetBytes(length);
    }
}
