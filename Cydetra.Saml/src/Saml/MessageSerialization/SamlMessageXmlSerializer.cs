/*
 * Converts a SAML message to an XmlElement by rejecting null and then delegating to the message's
 * own ToXml.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Cydetra.Saml.MessageSerialization.Interfaces;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.MessageSerialization;

public class SamlMessageXmlSerializer : ISamlMessageXmlSerializer
{
    public virtual XmlElement Serialize(SamlMessage message)
    {
        if (message == null) throw new ArgumentNullException(nameof(message));

        return message.ToXml();
    }
}
