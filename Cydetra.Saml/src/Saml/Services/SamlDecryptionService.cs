/*
 * Decrypts an XML Encryption element carried inside a SAML wrapper element, using an RSA private
 * key. DecryptXml rebuilds an EncryptedData object from the wrapper and attaches sibling
 * EncryptedKey elements as key-info clauses. It then branches on the data encryption algorithm:
 * AES-CBC goes through the framework's document decryption, and AES-GCM is split and decrypted by
 * hand. Both branches return the decrypted root element, report failures as
 * SamlDecryptionException, and run synchronously behind an already completed Task.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.TokenHandling;

namespace Cydetra.Saml.Services;

public class SamlDecryptionService : ISamlDecryptionService
{
    public Task<XmlElement> DecryptXml(XmlElement encryptedElement, AsymmetricAlgorithm encryptionKey)
    {
        if (encryptedElement == null) throw new ArgumentNullException(nameof(encryptedElement));
        if (encryptionKey == null) throw new ArgumentNullException(nameof(encryptionKey));

        // Both branches unwrap the session key with RSA, so any other key type is refused here.
        if (encryptionKey is not RSA rsa)
        {
            throw new SamlNotSupportedException($"Unsupported encryption key");
        }
            
        var encryptedData = GetEncryptedData(encryptedElement);

        // https://www.w3.org/TR/xmlenc-core1/#sec-Alg-MessageDigest
        // https://www.w3.org/TR/2013/REC-xmlenc-core1-20130411/#sec-Alg-MessageDigest
        // https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.xml.encryptedxml?view=net-8.0
        // Supported algorithms: https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.xml.algorithmsspecificationkeyedpermissionentry?view=net-8.0
        // This excludes the AES GCM algorithm, which is required to support
        switch (encryptedData.EncryptionMethod.KeyAlgorithm)
        {
            case EncryptedXml.XmlEncAES128Url:
            case EncryptedXml.XmlEncAES192Url:
            case EncryptedXml.XmlEncAES256Url:
                return Task.FromResult(DecryptAesCbc(encryptedData, rsa));

            case "http://www.w3.org/2009/xmlenc11#aes128-gcm":
            case "http://www.w3.org/2009/xmlenc11#aes256-gcm":
                return Task.FromResult(DecryptAesGcm(encryptedData, rsa));

            // Any other or missing algorithm URI ends here, quoted in the message.
            default:
                throw new SamlNotSupportedException($"Unsupported encryption algorithm of '{encryptedData.EncryptionMethod.KeyAlgorithm}'");
        }
    }

    /// <summary>
    /// Searches only the direct children of the wrapper. LoadXml loads the keys inside
    /// EncryptedData/KeyInfo first, and sibling EncryptedKey elements are appended after them; this
    /// order matters because DecryptAesGcm uses the first key clause.
    /// </summary>
    protected EncryptedData GetEncryptedData(XmlElement encryptedElement)
    {
        var encryptedDataElement = encryptedElement["EncryptedData", EncryptedXml.XmlEncNamespaceUrl];
        if (encryptedDataElement == null) throw new SamlDecryptionException("Encrypted xml is missing encrypted data element");
            
        var encryptedData = new EncryptedData();
        encryptedData.LoadXml(encryptedDataElement);

        foreach (var node in encryptedElement.ChildNodes)
        {
            if (node is XmlElement elem && elem.LocalName == "EncryptedKey" && elem.NamespaceURI == EncryptedXml.XmlEncNamespaceUrl)
            {
                var encryptedKey = new EncryptedKey();
                encryptedKey.LoadXml(elem);

                encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
            }
        }
            
        return encryptedData;
    }
        
    /// <summary>
    /// EncryptedXml.DecryptDocument works on a whole document and replaces each EncryptedData
    /// element with its plaintext. The data is therefore loaded as the root of a fresh document,
    /// and that root is the result. XML load errors are not wrapped.
    /// </summary>
    protected XmlElement DecryptAesCbc(EncryptedData encryptedData, RSA rsa)
    {
        var document = XmlExtensions.Create();
        var serializer = new EncryptedDataSerializer();
        try
        {
            // roundtrip for now since `DecryptDocument` is not supported by EncryptedData
            var encryptedDataElement = serializer.ToXml(encryptedData);
            document.LoadXml(encryptedDataElement.OuterXml);

            var encryptedXml = new RsaEncryptedXml(document, rsa);
            encryptedXml.DecryptDocument();
        }
        catch (CryptographicException exception)
        {
            throw new SamlDecryptionException($"Unable to decrypt xml", exception);
        }

        return document.DocumentElement;
    }

    /// <summary>
    /// The cipher value must hold a 12-byte nonce, then the ciphertext, then a 16-byte tag: 60
    /// bytes give 12, 32 and 16. Below 28 bytes the ciphertext count goes negative, ReadBytes
    /// throws, and the caller sees SamlDecryptionException.
    /// </summary>
    protected XmlElement DecryptAesGcm(EncryptedData encryptedData, RSA rsa)
    {
        const int nonceLength = 12;
        const int tagLength = 16;
        EncryptedKey? encryptedKey = null;
        // find first encrypted key
        foreach (var keyInfoNode in encryptedData.KeyInfo)
        {
            if (encryptedKey == null)
            {
                if (keyInfoNode is KeyInfoEncryptedKey keyInfoEncryptedKey)
                {
                    encryptedKey = keyInfoEncryptedKey.EncryptedKey;
                }
            }
        }

        if (encryptedKey == null)
        {
            throw new SamlDecryptionException("Could not parse encrypted session key");
        }
            
        byte[]? sessionKeyBytes;
        try
        {
            // OAEP is used only when the key's method is exactly the xmlenc RSA-OAEP URI; for any
            // other value DecryptKey uses PKCS#1 v1.5.
            sessionKeyBytes = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, rsa, encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
        }
        catch (Exception e)
        {
            throw new SamlDecryptionException("Unable to decrypt xml", e);
        }

        using var memoryStream = new MemoryStream(encryptedData.CipherData.CipherValue);
        using var binaryReader = new BinaryReader(memoryStream);
        byte[] nonce;
        byte[] ciphertext;
        byte[] tag;
        byte[]? plainBytes;

        try
        {
            nonce = binaryReader.ReadBytes(nonceLength);
            ciphertext = binaryReader.ReadBytes(encryptedData.CipherData.CipherValue.Length - tagLength - nonceLength);
            tag = binaryReader.ReadBytes(tagLength);

            using var aesGcm = new AesGcm(sessionKeyBytes, tag.Length);
            plainBytes = new byte[ciphertext.Length];
            // Decrypt throws when the tag does not verify the nonce and ciphertext, so no
            // plaintext is produced for altered input.
            aesGcm.Decrypt(nonce, ciphertext, tag, plainBytes);
        }
        catch (Exception e)
        {
            throw new SamlDecryptionException("Failed to decrypt xml", e);
        }

        // The plaintext is read as UTF-8 XML text.
        return XmlExtensions.CreateFromString(Encoding.UTF8.GetString(plainBytes)).DocumentElement!;
    }
}
