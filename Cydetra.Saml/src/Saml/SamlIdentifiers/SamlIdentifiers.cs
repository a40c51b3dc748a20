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

    /// <summary>
    /// Element names of the assertion schema.
    /// </summary>
    public static class ElementNames
    {
        public const string Assertion = "Assertion";
    }

    /// <summary>
    /// SAML namespace URIs.
    /// </summary>
    public static class Namespaces
    {
        public const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";
    }
}
