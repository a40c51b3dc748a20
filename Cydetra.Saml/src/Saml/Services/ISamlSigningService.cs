using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Cydetra.Saml.Configuration;

namespace Cydetra.Saml.Services;

/// <summary>
/// Signs redirect binding query strings and creates enveloped XML signatures.
/// </summary>
public interface ISamlSigningService
{
    Task<string> CreateRedirectBindingSignature(string queryString, X509Certificate2 signingCertificate, SigningOptions options);
    Task<XmlElement> CreateXmlSignature(XmlElement samlMessage, X509Certificate2 signingCertificate, SigningOptions options);
}
