/*
 * Unwraps a SAML Response or LogoutResponse from a SOAP ArtifactResponse and parses it as an
 * ordinary SamlResponse. The constructor keeps the whole input in ArtifactResponseXml and copies
 * the exact text of the inner message into ResponseXml. It then passes the located XElement
 * together with that text to ParseXml, which fills the inherited fields.
 */
using System.Linq;
using System.Xml.Linq;
using Cydetra.Saml.Exceptions;

namespace Cydetra.Saml.Models
{
    public class SamlArtifactResponseWrapper : SamlResponse
    {
        internal SamlArtifactResponseWrapper()
        {
        }

        public SamlArtifactResponseWrapper(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new System.ArgumentNullException(nameof(xml));
            }

            ArtifactResponseXml = xml;

            var xmlElement = LoadXElement(xml);
            var xmlDoc = LoadXmlElement(xml);

            var artifactResponse = xmlElement.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
            if (artifactResponse == null)
            {
                throw new SamlXmlParsingException("ArtifactResponse not found in SOAP artifact response");
            }

            // Only Response and LogoutResponse are accepted here, and the first one found at any
            // depth is used.
            var responseElement = artifactResponse.Descendants().FirstOrDefault(x => x.Name.LocalName == "Response" || x.Name.LocalName == "LogoutResponse");
            if (responseElement == null)
            {
                throw new SamlXmlParsingException("ArtifactResponse does not contain a SAML message");
            }

            ResponseXml = xmlDoc["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][responseElement.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;
            // ResponseXml is passed instead of the whole envelope, so the assertion lookups in
            // ParseXml run against the inner message's own root.
            this.ParseXml(responseElement, ResponseXml);
        }

        public string ResponseXml { get; internal set; }

        public string ArtifactResponseXml { get; internal set; }
    }
}
