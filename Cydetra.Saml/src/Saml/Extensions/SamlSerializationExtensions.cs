using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.Extensions;

/// <summary>
/// Turns SAML values and tokens into the text and XML forms the messages and metadata carry.
/// </summary>
public static class SamlSerializationExtensions
{
    /// <summary>
    /// SAML times are UTC with a trailing Z and no finer than milliseconds, for example
    /// 2024-01-31T09:30:00.000Z.
    /// </summary>
    public static string ToSamlDateTimeString(this DateTime dateTime)
    {
        return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
    }

    public static XElement ToXml(this Saml2Assertion assertion)
    {
        if (assertion == null)
        {
            throw new ArgumentNullException(nameof(assertion));
        }

        return Write(writer => new TokenSerializer().WriteAssertion(writer, assertion));
    }

    public static XElement ToXml(this Saml2Subject subject)
    {
        if (subject == null)
        {
            throw new ArgumentNullException(nameof(subject));
        }

        return Write(writer => new TokenSerializer().WriteSubjectElement(writer, subject));
    }

    /// <summary>
    /// The metadata document as text, signed when the descriptor has signing credentials.
    /// </summary>
    public static string ToMetadata(this SamlEntityDescriptor descriptor)
    {
        if (descriptor == null)
        {
            throw new ArgumentNullException(nameof(descriptor));
        }

        var builder = new StringBuilder();
        using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 }))
        {
            new SamlMetadataSerializationHelper().WriteMetadata(writer, descriptor);
        }

        return builder.ToString();
    }

    private static XElement Write(Action<XmlWriter> write)
    {
        var document = new XDocument();
        using (var writer = document.CreateWriter())
        {
            write(writer);
        }

        return document.Root;
    }

    private sealed class TokenSerializer : Saml2Serializer
    {
        public void WriteSubjectElement(XmlWriter writer, Saml2Subject subject) => WriteSubject(writer, subject);
    }
}
