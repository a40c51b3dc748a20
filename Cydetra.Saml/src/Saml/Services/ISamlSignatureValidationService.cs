using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Cydetra.Saml.Services;

/// <summary>
/// Checks redirect binding signatures and enveloped XML signatures against the partner's certificates.
/// </summary>
public interface ISamlSignatureValidationService
{
    Task<SignatureValidationResult> ValidateRedirectBindingSignature(string signedData, string signature, string signatureAlgorithm, IReadOnlyCollection<X509Certificate2> signingCertificates);
    Task<SignatureValidationResult> ValidateXmlSignature(XmlElement signedElement, IReadOnlyCollection<X509Certificate2> signingCertificates);
}
