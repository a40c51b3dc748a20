/*
 * Models a SAML protocol response, such as Response or LogoutResponse, both parsed from XML and
 * built for sending. ParseXml checks the namespace and version, then reads the header attributes,
 * Issuer and Status from the XElement. When an Assertion or EncryptedAssertion is a direct child,
 * it copies that node from a second XmlElement parse of the original text. ToXElement adds
 * InResponseTo, a Status block and the serialized Assertion to the base header, and ToXml loads
 * the result into an XmlDocument. ParseXml is internal so the artifact wrapper can reuse it on an
 * inner message.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using EntityId = Cydetra.IdentityModel.Metadata.EntityId;

namespace Cydetra.Saml.Models
{
    public class SamlResponse : SamlMessage
    {
        /// <summary>
        /// Type is left null here, and ToXElement names the root element after Type, so Type must
        /// be set before ToXml is called.
        /// </summary>
        public SamlResponse()
        {
            Id = new Saml2Id($"_{Guid.NewGuid():N}");
            Version = "2.0";
        }

        /// <summary>
        /// LoadXElement already rejects null or blank text before the chained constructor runs.
        /// </summary>
        public SamlResponse(string response)
            : this(LoadXElement(response), response)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }
        }

        public SamlResponse(XElement xml, string originalXml)
        {
            this.ParseXml(xml, originalXml);
        }

        public Saml2Id InResponseTo { get; set; }

        public SamlResponseStatus Status { get; set; }

        public Saml2Assertion Assertion { get; set; }

        public ClaimsIdentity Identity { get; set; }

        public XmlElement AssertionXml { get; set; }

        public XmlElement EncryptedAssertionXml { get; set; }

        internal void ParseXml(XElement xml, string originalXml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            if (string.IsNullOrWhiteSpace(originalXml))
            {
                throw new ArgumentNullException(nameof(originalXml));
            }

            // The root must be in the protocol namespace, so passing a bare Assertion or a SOAP
            // envelope fails here.
            if (xml.Name.Namespace != (XNamespace)"urn:oasis:names:tc:SAML:2.0:protocol")
            {
                throw new SamlXmlParsingException("Invalid SAMLResponse namespace");
            }

            Version = xml.Attribute("Version")?.Value;
            if (Version != "2.0")
            {
                throw new SamlNotSupportedException($"Unsupported SAML Version '{Version}'");
            }

            Type = xml.Name.LocalName;

            var idString = xml.Attribute("ID")?.Value;
            // Only a missing ID throws; an empty ID value still passes.
            if (idString == null)
            {
                throw new InvalidOperationException();
            }

            Id = new Saml2Id(idString);
            IssueInstant = xml.Attribute("IssueInstant")?.Value;

            var destinationString = xml.Attribute("Destination")?.Value;
            if (!string.IsNullOrWhiteSpace(destinationString))
            {
                if (!Uri.TryCreate(destinationString, UriKind.Absolute, out var uri))
                {
                    throw new SamlXmlParsingException("Destination Attribute does not contain a valid URI");
                }

                Destination = uri;
            }

            var inResponseToString = xml.Attribute("InResponseTo")?.Value;
            if (!string.IsNullOrWhiteSpace(inResponseToString))
            {
                InResponseTo = new Saml2Id(inResponseToString);
            }

            // Issuer must be a direct child in the assertion namespace. This is stricter than the
            // local-name match used by the artifact parser.
            var issuerString = xml.Element(SamlConstants.NameSpaces.Assertion + "Issuer")?.Value;
            if (!string.IsNullOrWhiteSpace(issuerString))
            {
                Issuer = new EntityId(issuerString);
            }

            // StatusMessage and StatusDetail are read through Parent, which is the Status element.
            // Reading Value on StatusDetail joins all of its descendant text.
            var statusCodeElement = xml.Element(SamlConstants.NameSpaces.Protocol + "Status")?.Element(SamlConstants.NameSpaces.Protocol + "StatusCode");
            var statusCodeString = statusCodeElement?.Attribute("Value")?.Value;
            if (!string.IsNullOrWhiteSpace(statusCodeString))
            {
                Status = new SamlResponseStatus(statusCodeString)
                {
                    Message = statusCodeElement.Parent.Element(SamlConstants.NameSpaces.Protocol + "StatusMessage")?.Value,
                    Detail = statusCodeElement.Parent.Element(SamlConstants.NameSpaces.Protocol + "StatusDetail")?.Value
                };
            }

            // Only direct-child assertions are counted. Zero leaves AssertionXml null, one is
            // copied, and two or more throw.
            var assertions = xml.Elements(SamlConstants.NameSpaces.Assertion + "Assertion").ToList();
            if (assertions.Any())
            {
                if (assertions.Count != 1)
                {
                    throw new SamlNotSupportedException("Multiple assertions found in response");
                }

                // The text is parsed again so the node keeps its markup as received. The indexer
                // returns the first direct child of the root in the assertion namespace.
                var doc = LoadXmlElement(originalXml);
                this.AssertionXml = doc["Assertion", "urn:oasis:names:tc:SAML:2.0:assertion"];
            }

            // This check is independent of the plain-assertion check above, so AssertionXml and
            // EncryptedAssertionXml can both be set.
            if (xml.Element(SamlConstants.NameSpaces.Assertion + "EncryptedAssertion") != null)
            {
                var doc = LoadXmlElement(originalXml);
                this.EncryptedAssertionXml = doc["EncryptedAssertion", "urn:oasis:names:tc:SAML:2.0:assertion"];
            }
        }

        public override XmlElement ToXml()
        {
            var doc = ToXElement();

            var response = XmlExtensions.Create();
            using (var reader = doc.CreateReader())
            {
                response.Load(reader);
            }

            return response.DocumentElement;
        }

        /// <summary>
        /// Children are added in the order Issuer, Status, Assertion, which is the order the SAML
        /// schema requires.
        /// </summary>
        protected override XElement ToXElement()
        {
            var doc = base.ToXElement();
            doc.AddAttributeIfNotNull("InResponseTo", this.InResponseTo?.Value);
            if (this.Status != null)
            {
                var statusElement = new XElement(SamlConstants.NameSpaces.Protocol + "Status");
                // StatusCode is always written when a Status exists; StatusMessage and
                // StatusDetail are written only when they are not blank.
                var statusCodeElement = new XElement(SamlConstants.NameSpaces.Protocol + "StatusCode",
                    new XAttribute("Value", this.Status.Code));
                statusElement.Add(statusCodeElement);
                if (!string.IsNullOrWhiteSpace(this.Status.Message))
                {
                    statusElement.Add(new XElement(
                        SamlConstants.NameSpaces.Protocol + "StatusMessage", this.Status.Message));
                }

                if (!string.IsNullOrWhiteSpace(this.Status.Detail))
                {
                    statusElement.Add(new XElement(
                        SamlConstants.NameSpaces.Protocol + "StatusDetail", this.Status.Detail));
                }

                doc.Add(statusElement);
            }

            if (this.Assertion != null)
            {
                // Only the Assertion object is serialized. A parsed response that has only
                // AssertionXml writes no assertion.
                doc.Add(this.Assertion.ToXml());
            }

            return doc;
        }
    }
}
