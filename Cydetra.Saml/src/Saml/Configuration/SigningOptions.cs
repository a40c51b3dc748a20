using System.Security.Cryptography.Xml;

namespace Cydetra.Saml.Configuration;

/// <summary>
/// The algorithms used when signing messages: RSA-SHA256 with a SHA-256 digest and exclusive
/// canonicalization unless set otherwise.
/// </summary>
public class SigningOptions
{
    public string SignatureAlgorithm { get; set; } = SignedXml.XmlDsigRSASHA256Url;
    public string DigestAlgorithm { get; set; } = SignedXml.XmlDsigSHA256Url;
    public string CanonicalizationMethod { get; set; } = SignedXml.XmlDsigExcC14NTransformUrl;
}
