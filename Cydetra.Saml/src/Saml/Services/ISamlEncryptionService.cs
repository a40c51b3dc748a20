using System.Security.Cryptography;
using System.Xml;

namespace Cydetra.Saml.Services;

/// <summary>
/// Encrypts an element, such as an assertion, for the partner holding the given public key.
/// </summary>
public interface ISamlEncryptionService
{
    Task<XmlElement> CreateEncryptedXml(XmlElement element, RSA encryptionKey);
}
