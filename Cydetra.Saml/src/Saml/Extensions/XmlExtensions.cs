using System.Xml;
using System.Xml.Linq;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// Safe XML loading and the edits made to SAML messages before they are sent: signature
/// placement, assertion encryption and the optional attributes and elements.
/// </summary>
public static class XmlExtensions
{
    private const string AssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";

    /// <summary>
    /// An empty document that keeps whitespace, which signed content needs, and resolves no
    /// external resources.
    /// </summary>
    public static XmlDocument Create()
    {
        return new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
    }

    /// <summary>
    /// Loads the text through a reader that refuses DTDs, so no entity can be expanded or
    /// fetched.
    /// </summary>
    public static XmlDocument CreateFromString(this string xml)
    {
        if (string.IsNullOrWhiteSpace(xml))
        {
            throw new ArgumentNullException(nameof(xml));
        }

        var document = Create();
        using (var stringReader = new StringReader(xml))
        using (var reader = stringReader.CreateXmlReader())
        {
            document.Load(reader);
        }

        return document;
    }

    public static XmlReader CreateXmlReader(this TextReader textReader)
    {
        if (textReader == null)
        {
            throw new ArgumentNullException(nameof(textReader));
        }

        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        return XmlReader.Create(textReader, settings);
    }

    /// <summary>
    /// Reads the current element's text as a URI of the given kind; text that is no such URI
    /// gives null.
    /// </summary>
    public static Uri ReadUriElement(this XmlDictionaryReader reader, UriKind kind)
    {
        if (reader == null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        var value = reader.ReadElementContentAsString();
        return Uri.TryCreate(value?.Trim(), kind, out var uri) ? uri : null;
    }

    /// <summary>
    /// Places the signature where the SAML schema wants it: right after the Issuer element, or
    /// first when the message has no Issuer.
    /// </summary>
    public static void SignMessage(this XmlElement message, XmlElement signature)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        if (signature == null)
        {
            throw new ArgumentNullException(nameof(signature));
        }

        var signatureNode = message.OwnerDocument.ImportNode(signature, true);
        var issuer = message["Issuer", AssertionNamespace];
        if (issuer != null)
        {
            message.InsertAfter(signatureNode, issuer);
        }
        else
        {
            message.PrependChild(signatureNode);
        }
    }

    /// <summary>
    /// Replaces the assertion with an EncryptedAssertion holding the encrypted data.
    /// </summary>
    public static void EncryptAssertion(this XmlElement message, XmlElement assertion, XmlElement encryptedData)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        if (assertion == null)
        {
            throw new ArgumentNullException(nameof(assertion));
        }

        if (encryptedData == null)
        {
            throw new ArgumentNullException(nameof(encryptedData));
        }

        var encryptedAssertion = message.OwnerDocument.CreateElement("saml2", "EncryptedAssertion", AssertionNamespace);
        encryptedAssertion.AppendChild(message.OwnerDocument.ImportNode(encryptedData, true));
        message.ReplaceChild(encryptedAssertion, assertion);
    }

    public static XElement ToXElement(this XmlElement element)
    {
        if (element == null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        using var reader = new XmlNodeReader(element);
        return XElement.Load(reader, LoadOptions.PreserveWhitespace);
    }

    public static void AddAttributeIfNotNull(this XElement element, XName name, object value)
    {
        if (value != null)
        {
            element.Add(new XAttribute(name, value));
        }
    }

    /// <summary>
    /// Returns the element added, or null when the value was null and nothing was added.
    /// </summary>
    public static XElement AddElementIfNotNull(this XElement element, XName name, object value)
    {
        if (value == null)
        {
            return null;
        }

        var child = new XElement(name, value);
        element.Add(child);
        return child;
    }
}
