using System.Security.Cryptography;
using System.Xml;

namespace Cydetra.Saml.Services;

/// <summary>
/// Decrypts an EncryptedAssertion (or other encrypted element) with the service provider's private key.
/// </summary>
public interface ISamlDecryptionService
{
    Task<XmlElement> DecryptXml(XmlElement encryptedElement, AsymmetricAlgorithm encryptionKey);
}
