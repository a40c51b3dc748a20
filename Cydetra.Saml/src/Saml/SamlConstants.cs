using System.Security.Cryptography.Xml;
using System.Xml.Linq;

namespace Cydetra.Saml;

/// <summary>
/// SAML 2.0 namespaces, binding URIs and the transforms allowed in message signatures.
/// </summary>
public static class SamlConstants
{
    public static class NameSpaces
    {
        public static readonly XNamespace Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
        public static readonly XNamespace Assertion = SamlIdentifiers.Namespaces.Assertion;
        public static readonly XNamespace SoapEnvelope = "http://schemas.xmlsoap.org/soap/envelope/";
    }

    public static class BindingUris
    {
        public const string HttpRedirect = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
        public const string HttpPost = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
        public const string HttpArtifact = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
        public const string Soap = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
    }

    /// <summary>
    /// SAML signatures may use only the enveloped signature transform and exclusive canonicalization.
    /// </summary>
    public static readonly ICollection<string> AllowedTransforms = new HashSet<string>
    {
        SignedXml.XmlDsigEnvelopedSignatureTransformUrl,
        SignedXml.XmlDsigExcC14NTransformUrl,
        SignedXml.XmlDsigExcC14NWithCommentsTransformUrl
    };
}
