using Cydetra.Saml.Exceptions;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Cydetra.Saml.Models
{
    /// <summary>
    /// SamlRequestWrapper from SAML Artifact
    /// </summary>
    public class SamlArtifactRequestWrapper : SamlRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SamlArtifactRequestWrapper"/> class.
        /// </summary>
        /// <param name="xml">The SAML response XML.</param>
        /// <exception cref="ArgumentNullException">Thrown if the xml string is missing or blank</exception>
        public SamlArtifactRequestWrapper(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            ArtifactResponseXml = xml;
            var document = LoadXElement(xml);
            var xmlelement = LoadXmlElement(xml);
            var artifactResponseElement = document.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
            if (artifactResponseElement == null)
            {
                throw new SamlXmlParsingException("ArtifactResponse not found in SOAP artifact response");
            }

            var samlRequestElement = artifactResponseElement.Descendants().FirstOrDefault(x => x.Name.LocalName == "AuthnRequest" || x.Name.LocalName == "LogoutRequest");
            if (samlRequestElement == null)
            {
                throw new SamlXmlParsingException("ArtifactResponse does not contain a SAML message");
            }

            SamlRequestXml = xmlelement["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][samlRequestElement.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;
            ParseXml(samlRequestElement);
        }

        /// <summary>
        /// Gets the SAML message XML.
        /// </summary>
        public string SamlRequestXml { get; }

        /// <summary>
        /// Gets the SAML artifact response XML.
        /// </summary>
        public string ArtifactResponseXml { get; }
    }
}
