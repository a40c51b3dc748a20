// SAML 2.0 identifiers. ElementNames and Namespaces are namespaces holding a class each, so the
// callers' SamlIdentifiers.ElementNames.ElementNames.Assertion resolves.
namespace Cydetra.Saml.SamlIdentifiers
{
    /// <summary>
    /// Signature algorithm URIs.
    /// </summary>
    public static class SignatureMethods
    {
        public const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
    }

    /// <summary>
    /// Protocol binding URIs.
    /// </summary>
    public static class ProtocolBindings
    {
        public const string HttpRedirect = SamlConstants.BindingUris.HttpRedirect;
        public const string HttpPost = SamlConstants.BindingUris.HttpPost;
    }

    /// <summary>
    /// Element names of protocol messages.
    /// </summary>
    public static class MessageTypes
    {
        public const string Response = SamlMessageType.Response;
    }
}

namespace Cydetra.Saml.SamlIdentifiers.ElementNames
{
    /// <summary>
    /// Element names of the assertion schema.
    /// </summary>
    public static class ElementNames
    {
        public const string Assertion = "Assertion";
    }
}

namespace Cydetra.Saml.SamlIdentifiers.Namespaces
{
    /// <summary>
    /// SAML namespace URIs.
    /// </summary>
    public static class NamespaceUris
    {
        public const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";
    }
}
