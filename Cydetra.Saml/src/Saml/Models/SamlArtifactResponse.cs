/*
 * Reads and writes a SAML ArtifactResponse carried in a SOAP envelope. The parsing constructor
 * reads the input twice. An XElement parse is used to find elements and read ID, Version,
 * IssueInstant, InResponseTo, Issuer and Status. An XmlElement parse of the same text is used to
 * copy the ArtifactResponse and any inner SAML message out as raw OuterXml. ToXml goes the other
 * way: it builds the ArtifactResponse from the inherited fields, appends the stored inner message,
 * and loads the result into an XmlDocument.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Models
{
    public class SamlArtifactResponse : SamlResponse
    {
        public string ArtifactResponseXml { get; set; }

        public string SamlMessageXml { get; set; }

        public string SamlMessageType { get; set; }

        /// <summary>
        /// Builds an outgoing response. The ID is an underscore followed by 32 hex digits, because
        /// the N format drops the hyphens. The underscore keeps the ID from starting with a digit,
        /// which an XML ID may not do.
        /// </summary>
        public SamlArtifactResponse()
        {
            Id = new Saml2Id($"_{Guid.NewGuid():N}");
            Version = "2.0";
            Type = "ArtifactResponse";
        }

        public SamlArtifactResponse(string xml)
            : this(LoadXElement(xml), xml)
        {
        }

        /// <summary>
        /// Both arguments must describe the same document. The XElement is used for lookups, and
        /// the string is reparsed so that parts can be copied exactly as received.
        /// </summary>
        internal SamlArtifactResponse(XElement xml, string originalXml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            if (string.IsNullOrWhiteSpace(originalXml))
            {
                throw new ArgumentNullException(nameof(originalXml));
            }

            // The root must be a SOAP envelope, so a bare ArtifactResponse without its envelope is
            // rejected here.
            if (xml.Name.Namespace != (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/")
            {
                throw new SamlXmlParsingException("Invalid Soap envelop namespace");
            }

            // Matches by local name at any depth, in any namespace. The copy step further down,
            // however, expects it in the SAML protocol namespace as a direct child of Body.
            var artifactResponse = xml.Descendants().FirstOrDefault(x => x.Name.LocalName == "ArtifactResponse");
            if (artifactResponse == null)
            {
                throw new SamlXmlParsingException("Artifact Response not found in Soap Request");
            }

            Version = artifactResponse.Attribute("Version")?.Value;
            // A missing attribute gives null, which also fails this check, and the message then
            // shows ''.
            if (Version != "2.0")
            {
                throw new SamlNotSupportedException($"Unsupported SAML Version '{Version}'");
            }

            Type = artifactResponse.Name.LocalName;

            var idString = artifactResponse.Attribute("ID")?.Value;

            if (idString == null)
            {
                throw new InvalidOperationException("Invalid Artifact Response ID");
            }

            Id = new Saml2Id(idString);

            IssueInstant = artifactResponse.Attribute("IssueInstant")?.Value;

            // InResponseTo is set only when the attribute holds a value, and stays null otherwise.
            var inResponseToString = artifactResponse.Attribute("InResponseTo")?.Value;
            if (!string.IsNullOrWhiteSpace(inResponseToString))
            {
                InResponseTo = new Saml2Id(inResponseToString);
            }

            // Issuer is taken from direct children only, matched by local name.
            var issuerString = artifactResponse.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
            if (!string.IsNullOrWhiteSpace(issuerString))
            {
                Issuer = new EntityId(issuerString);
            }

            var originalDocument = LoadXmlElement(originalXml);
            // Each XmlElement indexer returns the first child with that name and namespace. Going
            // from the envelope through Body to ArtifactResponse keeps the source markup instead
            // of reserializing the XElement.
            ArtifactResponseXml = originalDocument["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;

            // Takes the first descendant with one of four local names, but the copy below expects
            // that element as a direct child of the ArtifactResponse.
            var samlMessage = artifactResponse.Descendants().FirstOrDefault(x => x.Name.LocalName == "AuthnRequest" || x.Name.LocalName == "LogoutRequest" || x.Name.LocalName == "Response" || x.Name.LocalName == "LogoutResponse");
            if (samlMessage != null)
            {
                SamlMessageXml = originalDocument["Body", "http://schemas.xmlsoap.org/soap/envelope/"]["ArtifactResponse", "urn:oasis:names:tc:SAML:2.0:protocol"][samlMessage.Name.LocalName, "urn:oasis:names:tc:SAML:2.0:protocol"].OuterXml;
                SamlMessageType = samlMessage.Name.LocalName;
            }

            // Status is looked up as a direct child of the ArtifactResponse.
            var statusCodeElement = artifactResponse.Element(SamlConstants.NameSpaces.Protocol + "Status")?.Element(SamlConstants.NameSpaces.Protocol + "StatusCode");
            var statusCodeString = statusCodeElement?.Attribute("Value")?.Value;
            if (!string.IsNullOrWhiteSpace(statusCodeString))
            {
                Status = new SamlResponseStatus(statusCodeString)
                {
                    Message = statusCodeElement.Parent.Element(SamlConstants.NameSpaces.Protocol + "StatusMessage")?.Value,
                    Detail = statusCodeElement.Parent.Element(SamlConstants.NameSpaces.Protocol + "StatusDetail")?.Value
                };
            }
        }

        public override XmlElement ToXml()
        {
            var artifactResponse = ToXElement();
            if (!string.IsNullOrWhiteSpace(SamlMessageXml))
            {
                // The stored message text is parsed again and appended as the last child, after
                // Issuer and any Status.
                artifactResponse.Add(new XElement(LoadXElement(SamlMessageXml)));
            }

            var doc = XmlExtensions.Create();
            using (var reader = artifactResponse.CreateReader())
            {
                doc.Load(reader);
            }

            return doc.DocumentElement;
        }
    }
}
