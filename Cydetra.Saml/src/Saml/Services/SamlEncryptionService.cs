using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Cydetra.Saml.Services;

/// <summary>
/// Encrypts an element with a fresh AES-256 key, carried in the EncryptedData's KeyInfo encrypted
/// with the partner's RSA key (RSA-OAEP).
/// </summary>
public class SamlEncryptionService : ISamlEncryptionService
{
    public Task<XmlElement> CreateEncryptedXml(XmlElement element, RSA encryptionKey)
    {
        if (element == null) throw new ArgumentNullException(nameof(element));
        if (encryptionKey == null) throw new ArgumentNullException(nameof(encryptionKey));

        // A new AES key is made per call and disposed when the method returns. The size is set
        // before the key is read, so the key is 256-bit.
        using var sessionKey = Aes.Create();
        sessionKey.KeySize = 256;

        // Passing false encrypts the whole element rather than its content, matching the element
        // type.
        var encryptedData = new EncryptedData
        {
            Type = EncryptedXml.XmlEncElementUrl,
            EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
            CipherData = { CipherValue = new EncryptedXml().EncryptData(element, sessionKey, false) }
        };

        // Passing true selects OAEP padding, matching the RSA-OAEP method named here.
        var encryptedKey = new EncryptedKey
        {
            EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl),
            CipherData = new CipherData(EncryptedXml.EncryptKey(sessionKey.Key, encryptionKey, true))
        };
        encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

        return Task.FromResult(encryptedData.GetXml());
    }
}
