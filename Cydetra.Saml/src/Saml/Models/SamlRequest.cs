/*
 * Parses a SAML protocol request element, such as an AuthnRequest or LogoutRequest, into settable
 * properties and writes those properties back out as an XmlElement. The string constructor goes
 * through LoadXElement and then ParseXml, which checks namespace, version and ID before it reads
 * the optional attributes and child elements; any failure throws and leaves the object partly
 * filled. ToXml extends the element from the base ToXElement with request attributes and children,
 * then loads it through an XmlReader into a document from XmlExtensions.Create. Several lookups
 * match by local name on read, while ToXml always writes fixed namespaces, for example NameID in
 * the assertion namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;

namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Models AuthnRequest and LogoutRequest; a single class holds the fields of both request
    /// types.
    /// </summary>
    public class SamlRequest : SamlMessage
    {
        /// <summary>
        /// Builds an outgoing request with a fresh ID: an underscore followed by the 32 hex digits
        /// of a new Guid, so the ID never starts with a digit.
        /// </summary>
        public SamlRequest()
        {
            Id = new Saml2Id($"_{Guid.NewGuid():N}");
            Version = "2.0";
        }

        /// <summary>
        /// The null check runs after LoadXElement, which has already thrown ArgumentNullException
        /// for null or blank input.
        /// </summary>
        public SamlRequest(string request)
            : this(LoadXElement(request))
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
        }

        /// <summary>
        /// Does no text parsing; ParseXml performs all validation on the given element.
        /// </summary>
        public SamlRequest(XElement xml)
        {
            // ParseXml is protected, so a derived class can also call it to fill the shared
            // properties.
            this.ParseXml(xml);
        }

        protected void ParseXml(XElement xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            // Only the root namespace is checked; child lookups below often match by local name
            // alone.
            if (xml.Name.Namespace != (XNamespace)"urn:oasis:names:tc:SAML:2.0:protocol")
            {
                throw new SamlXmlParsingException("Invalid SAMLRequest namespace");
            }

            // A missing Version attribute gives null, which fails the check below with the message
            // "Unsupported SAML Version ''".
            Version = xml.Attribute("Version")?.Value;
            if (Version != "2.0")
            {
                throw new SamlNotSupportedException($"Unsupported SAML Version '{Version}'");
            }

            // Any local name in the protocol namespace passes, so Type is whatever the root
            // element is called.
            Type = xml.Name.LocalName;

            var idString = xml.Attribute("ID")?.Value;
            // A missing ID throws an exception with no message, whereas an empty ID is accepted.
            if (idString == null)
            {
                throw new InvalidOperationException();
            }

            Id = new Saml2Id(idString);
            // This reads the same attribute a second time, so Version is still "2.0" here.
            Version = xml.Attribute("Version")?.Value;
            // These four values are stored as raw strings; IssueInstant and NotOnOrAfter are not
            // checked as dates.
            ProtocolBinding = xml.Attribute("ProtocolBinding")?.Value;
            IssueInstant = xml.Attribute("IssueInstant")?.Value;
            NotOnOrAfter = xml.Attribute("NotOnOrAfter")?.Value;
            Reason = xml.Attribute("Reason")?.Value;
            // Only the first direct child named SessionIndex, in any namespace, is kept, even when
            // there are several.
            SessionIndex = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "SessionIndex")?.Value;

            var destination = xml.Attribute("Destination")?.Value;
            if (!string.IsNullOrWhiteSpace(destination))
            {
                // The Uri constructor throws UriFormatException for an invalid value; this is not
                // wrapped in SamlXmlParsingException.
                Destination = new Uri(destination);
            }

            var acsUrl = xml.Attribute("AssertionConsumerServiceURL")?.Value;
            if (!string.IsNullOrWhiteSpace(acsUrl))
            {
                // A value with no scheme, such as "acs", makes the Uri constructor throw
                // UriFormatException.
                AssertionConsumerServiceUrl = new Uri(acsUrl);
            }

            var acsIndex = xml.Attribute("AssertionConsumerServiceIndex")?.Value;
            if (!string.IsNullOrWhiteSpace(acsIndex))
            {
                // int.Parse throws on non-numeric or out-of-range input, for example "abc" or
                // "99999999999".
                AssertionConsumerServiceIndex = int.Parse(acsIndex);
            }

            var forceAuthnString = xml.Attribute("ForceAuthn")?.Value;
            if (!string.IsNullOrWhiteSpace(forceAuthnString))
            {
                try
                {
                    // XmlConvert accepts only "true", "false", "1" and "0"; for example "yes"
                    // throws a FormatException.
                    ForceAuthentication = XmlConvert.ToBoolean(forceAuthnString);
                }
                catch (FormatException e)
                {
                    throw new SamlXmlParsingException("ForceAuthn could not be parsed into a boolean", e);
                }
            }

            // Issuer is the first direct child with that local name, in any namespace.
            var issuerString = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "Issuer")?.Value;
            if (!string.IsNullOrWhiteSpace(issuerString))
            {
                Issuer = new EntityId(issuerString);
            }

            // Unlike Issuer, RequestedAuthnContext must be in the protocol namespace exactly.
            var contextElement = xml.Element(SamlConstants.NameSpaces.Protocol + "RequestedAuthnContext");
            if (contextElement != null)
            {
                // Defaults to Exact; if the Comparison value is unrecognized, TryParse sets
                // comparison to the default enum value rather than leaving it as Exact.
                var comparison = Comparison.Exact;
                // An element can hold at most one attribute with a given name, so this list has
                // zero or one item.
                var comparisonAttribute = contextElement.Attributes("Comparison").ToList();
                if (comparisonAttribute.Any())
                {
                    // Matching ignores case, so "minimum" and "Minimum" both parse.
                    Enum.TryParse(comparisonAttribute.First().Value, true, out comparison);
                }

                // Each AuthnContextClassRef must be an absolute URI, otherwise the Uri constructor
                // throws.
                var contextReferences = contextElement.Elements(SamlConstants.NameSpaces.Assertion + "AuthnContextClassRef").Select(element => new Uri(element.Value)).ToList();
                // With no AuthnContextClassRef children, an empty but non-null list is stored.
                this.RequestedAuthenticationContext = new RequestedAuthenticationContext { ContextClassReferences = contextReferences, Comparison = comparison };
            }

            // Scoping and IDPList must both be in the protocol namespace; when either is missing,
            // AllowedIdPs stays null, which ToXml treats differently from an empty list.
            var idpListNode = xml.Element(SamlConstants.NameSpaces.Protocol + "Scoping")?.Element(SamlConstants.NameSpaces.Protocol + "IDPList");
            if (idpListNode != null)
            {
                this.AllowedIdPs = new List<string>();
                foreach (var idp in idpListNode.Elements(SamlConstants.NameSpaces.Protocol + "IDPEntry"))
                {
                    // An IDPEntry without ProviderID adds a null entry; ToXml skips such entries
                    // when writing.
                    this.AllowedIdPs.Add(idp.Attribute("ProviderID")?.Value);
                }
            }

            // NameID is matched by local name among direct children; a blank or whitespace-only
            // value leaves NameId null and its attributes are ignored.
            var nameIdElement = xml.Elements().FirstOrDefault(x => x.Name.LocalName == "NameID");
            if (!string.IsNullOrWhiteSpace(nameIdElement?.Value))
            {
                this.NameId = new Saml2NameIdentifier(nameIdElement.Value);
                var nameIdFormat = nameIdElement.Attribute("Format");
                if (!string.IsNullOrWhiteSpace(nameIdFormat?.Value))
                {
                    // A Format value that cannot be parsed as a URI makes the Uri constructor
                    // throw.
                    this.NameId.Format = new Uri(nameIdFormat.Value);
                }

                var nameIdSpNameQualifier = nameIdElement.Attribute("SPNameQualifier");
                if (!string.IsNullOrWhiteSpace(nameIdSpNameQualifier?.Value))
                {
                    this.NameId.SPNameQualifier = nameIdSpNameQualifier.Value;
                }
            }

            var nameIdPolicyNode = xml.Element(SamlConstants.NameSpaces.Protocol + "NameIDPolicy");
            if (nameIdPolicyNode != null)
            {
                // NameIdPolicy is created whenever the element exists, even if it has no usable
                // attributes.
                this.NameIdPolicy = new NameIdPolicy();

                var nameIdPolicyFormat = nameIdPolicyNode.Attribute("Format")?.Value;
                if (!string.IsNullOrWhiteSpace(nameIdPolicyFormat))
                {
                    this.NameIdPolicy.Format = nameIdPolicyFormat;
                }

                var nameIdPolicyAllowCreate = nameIdPolicyNode.Attribute("AllowCreate")?.Value;
                if (!string.IsNullOrWhiteSpace(nameIdPolicyAllowCreate))
                {
                    try
                    {
                        this.NameIdPolicy.AllowCreate = XmlConvert.ToBoolean(nameIdPolicyAllowCreate);
                    }
                    catch (FormatException e)
                    {
                        throw new SamlXmlParsingException("NameIdPolicy AllowCreate could not be parsed into a boolean", e);
                    }
                }
            }

            // Both Subject and its NameID must be in the assertion namespace, unlike the
            // root-level NameID lookup above.
            var sub = xml.Element(SamlConstants.NameSpaces.Assertion + "Subject")?.Element(SamlConstants.NameSpaces.Assertion + "NameID");
            if (sub != null)
            {
                var subNameId = sub.Value;
                var subNameFormat = sub.Attribute("Format")?.Value;
                if (!string.IsNullOrWhiteSpace(subNameId))
                {
                    // Subject is set only when the NameID has text; otherwise it stays null.
                    Subject = new Saml2Subject(new Saml2NameIdentifier(subNameId));
                    // A missing or relative Format is rejected by IsWellFormedUriString, so Format
                    // is then simply not set.
                    if (Uri.IsWellFormedUriString(subNameFormat, UriKind.Absolute))
                    {
                        Subject.NameId.Format = new Uri(subNameFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Null when the attribute was absent or blank, so it is not confused with index 0.
        /// </summary>
        public int? AssertionConsumerServiceIndex { get; set; }

        public Uri AssertionConsumerServiceUrl { get; set; }

        public string ProtocolBinding { get; set; }

        public Saml2NameIdentifier NameId { get; set; }

        public NameIdPolicy NameIdPolicy { get; set; }

        public string SessionIndex { get; set; }

        /// <summary>
        /// False both when ForceAuthn is absent and when it parsed as false.
        /// </summary>
        public bool ForceAuthentication { get; set; }

        public RequestedAuthenticationContext RequestedAuthenticationContext { get; set; }

        public string NotOnOrAfter { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// Null when the request had no IDPList; after parsing it may hold null entries.
        /// </summary>
        public ICollection<string> AllowedIdPs { get; set; }

        public Saml2Subject Subject { get; set; }

        /// <summary>
        /// Child elements are written in this order: Subject, NameIDPolicy, RequestedAuthnContext,
        /// Scoping, NameID, SessionIndex, all after Issuer.
        /// </summary>
        public override XmlElement ToXml()
        {
            // The base element is extended in place, so the attributes below follow the ones
            // ToXElement already wrote.
            var request = this.ToXElement();
            request.AddAttributeIfNotNull("AssertionConsumerServiceURL", this.AssertionConsumerServiceUrl);
            request.AddAttributeIfNotNull("AssertionConsumerServiceIndex", this.AssertionConsumerServiceIndex);
            request.AddAttributeIfNotNull("ProtocolBinding", this.ProtocolBinding);
            request.AddAttributeIfNotNull("NotOnOrAfter", this.NotOnOrAfter);
            request.AddAttributeIfNotNull("Reason", this.Reason);

            // ForceAuthn is written only when true; false is expressed by leaving the attribute
            // out.
            if (this.ForceAuthentication)
            {
                request.AddAttributeIfNotNull("ForceAuthn", "true");
            }

            if (this.Subject != null)
            {
                request.Add(this.Subject.ToXml());
            }

            if (this.NameIdPolicy != null)
            {
                var nameIdPolicyElement = new XElement(SamlConstants.NameSpaces.Protocol + "NameIDPolicy");
                nameIdPolicyElement.AddAttributeIfNotNull("AllowCreate", this.NameIdPolicy.AllowCreate);
                nameIdPolicyElement.AddAttributeIfNotNull("Format", this.NameIdPolicy.Format);
                request.Add(nameIdPolicyElement);
            }

            if (this.RequestedAuthenticationContext != null)
            {
                var requestedAuthContexts = new XElement(SamlConstants.NameSpaces.Protocol + "RequestedAuthnContext");
                // Writes the enum name in lowercase, for example Minimum becomes "minimum".
                var comparison = this.RequestedAuthenticationContext.Comparison.ToString().ToLowerInvariant();
                requestedAuthContexts.AddAttributeIfNotNull("Comparison", comparison);
                // The list is enumerated directly, so a hand-built context needs a non-null
                // ContextClassReferences; parsed contexts always have one.
                foreach (var item in this.RequestedAuthenticationContext.ContextClassReferences)
                {
                    requestedAuthContexts.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "AuthnContextClassRef", item);
                }

                request.Add(requestedAuthContexts);
            }

            // A non-null but empty list still writes an empty Scoping/IDPList.
            if (AllowedIdPs != null)
            {
                var scopingElement = new XElement(SamlConstants.NameSpaces.Protocol + "Scoping");
                var idpList = new XElement(SamlConstants.NameSpaces.Protocol + "IDPList");
                foreach (var allowedIdP in AllowedIdPs)
                {
                    // For example, entries "a", null and " " produce a single IDPEntry for "a".
                    if (!string.IsNullOrWhiteSpace(allowedIdP))
                    {
                        var idpEntry = new XElement(SamlConstants.NameSpaces.Protocol + "IDPEntry", new XAttribute("ProviderID", allowedIdP));
                        idpList.Add(idpEntry);
                    }
                }

                scopingElement.Add(idpList);
                request.Add(scopingElement);
            }

            // Attributes are attached only through the returned element, so nothing is written for
            // them when no NameID element was added.
            var nameIdElement = request.AddElementIfNotNull(SamlConstants.NameSpaces.Assertion + "NameID", this.NameId?.Value);
            if (nameIdElement != null)
            {
                nameIdElement.AddAttributeIfNotNull("SPNameQualifier", this.NameId?.SPNameQualifier);
                nameIdElement.AddAttributeIfNotNull("Format", this.NameId?.Format);
            }

            // A whitespace-only SessionIndex is not written, even though ParseXml stores whatever
            // text it found.
            if (!string.IsNullOrWhiteSpace(SessionIndex))
            {
                request.AddElementIfNotNull(SamlConstants.NameSpaces.Protocol + "SessionIndex", this.SessionIndex);
            }

            // Loading through a reader turns the XElement tree into the XmlElement the return type
            // needs, owned by a new document on each call.
            var doc = XmlExtensions.Create();
            using (var reader = request.CreateReader())
            {
                doc.Load(reader);
            }

            return doc.DocumentElement;
        }
    }
}
