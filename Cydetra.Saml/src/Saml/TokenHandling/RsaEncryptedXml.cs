using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Cydetra.Saml.TokenHandling;

/// <summary>
/// Decrypts a document's encrypted data with a session key that is itself decrypted by the given
/// RSA private key, so no key has to be registered by name.
/// </summary>
public class RsaEncryptedXml : EncryptedXml
{
    private readonly RSA rsa;

    public RsaEncryptedXml(XmlDocument document, RSA rsa) : base(document)
    {
        this.rsa = rsa ?? throw new ArgumentNullException(nameof(rsa));
    }

    public override byte[] DecryptEncryptedKey(EncryptedKey encryptedKey)
    {
        if (encryptedKey == null)
        {
            throw new ArgumentNullException(nameof(encryptedKey));
        }

        // OAEP only for the RSA-OAEP key transport URI; RSA 1.5 otherwise.
        var useOaep = encryptedKey.EncryptionMethod?.KeyAlgorithm == XmlEncRSAOAEPUrl;
        return DecryptKey(encryptedKey.CipherData.CipherValue, this.rsa, useOaep);
    }
}
