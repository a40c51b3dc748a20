using System.Xml;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.MessageSerialization.Interfaces;

/// <summary>
/// Serializes a SAML message model to XML.
/// </summary>
public interface ISamlMessageXmlSerializer
{
    XmlElement Serialize(SamlMessage message);
}
