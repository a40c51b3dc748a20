/*
 * Holds the fields shared by SAML protocol messages and the helpers subclasses use to move between
 * XML text and objects. ToXElement builds a root element named after Type in the protocol
 * namespace and declares the saml2p and saml2 prefixes. It writes ID, Version, IssueInstant,
 * Destination and Issuer, skipping any that are null. Both loaders reject blank input and return
 * the root of a freshly parsed document. Subclasses use LoadXElement for lookups and
 * LoadXmlElement for exact copies of subelements.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Models
{
    public abstract class SamlMessage
    {
        public Saml2Id Id { get; set; }

        public string Type { get; set; }

        public string Version { get; set; }

        public EntityId Issuer { get; set; }

        public string IssueInstant { get; set; }

        public Uri Destination { get; set; }

        public abstract XmlElement ToXml();

        protected virtual XElement ToXElement()
        {
            var element = new XElement(SamlConstants.NameSpaces.Protocol + Type);
            element.Add(new XAttribute(XNamespace.Xmlns + "saml2p", "urn:oasis:names:tc:SAML:2.0:protocol"));
            element.Add(new XAttribute(XNamespace.Xmlns + "saml2", "urn:oasis:names:tc:SAML:2.0:assertion"));
            // Id is dereferenced without a check, so it must be set before this call. The
            // constructors shown set it on every path that completes.
            element.AddAttributeIfNotNull("ID", this.Id.Value);
            element.AddAttributeIfNotNull("Version", this.Version);
            element.AddAttributeIfNotNull("IssueInstant", this.IssueInstant);
            // OriginalString writes the URI exactly as it was given, not in its normalized form.
            element.AddAttributeIfNotNull("Destination", Destination?.OriginalString);
            element.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "Issuer", this.Issuer?.Id);
            return element;
        }

        protected static XElement LoadXElement(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            // Any DOCTYPE is skipped, and with no resolver nothing external is fetched while
            // parsing.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (TextReader stringReader = new StringReader(xml))
            using (var reader = XmlReader.Create(stringReader, readerSettings))
            {
                // PreserveWhitespace keeps whitespace text nodes, so element values match the
                // input.
                return XDocument.Load(reader, LoadOptions.PreserveWhitespace).Root;
            }
        }

        protected static XmlElement LoadXmlElement(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                throw new ArgumentNullException(nameof(xml));
            }

            var doc = XmlExtensions.CreateFromString(xml);
            return doc.DocumentElement;
        }
    }
}
