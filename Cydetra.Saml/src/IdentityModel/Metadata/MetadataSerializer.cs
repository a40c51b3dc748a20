using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Xml;
using KeyInfo = Microsoft.IdentityModel.Xml.KeyInfo;
using Reference = System.Security.Cryptography.Xml.Reference;

namespace Cydetra.IdentityModel.Metadata
{
    /// <summary>
    /// Writes an entity descriptor as SAML 2.0 metadata, in the element order of the OASIS
    /// metadata schema. A descriptor with SigningCredentials gets an ID and an enveloped signature
    /// as its first child.
    /// </summary>
    public class MetadataSerializer
    {
        private const string Namespace = "urn:oasis:names:tc:SAML:2.0:metadata";
        private const string Prefix = "md";
        private const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";

        public void WriteMetadata(XmlWriter writer, MetadataBase metadata)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            // Unsigned metadata goes straight to the caller's writer, with no ID attribute.
            if (metadata.SigningCredentials == null)
            {
                WriteMetadataElement(writer, metadata, null);
                return;
            }

            // The signature covers the finished element, so it is built in a document first and
            // copied to the writer once signed.
            var id = "_" + Guid.NewGuid().ToString("N");
            // The leading underscore keeps the ID a valid NCName, since a 32-digit "N" GUID can
            // start with a digit. PreserveWhitespace keeps the digested text as written, and a
            // null XmlResolver stops external resources from being fetched.
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            // Disposing the writer flushes it into the document; signing must come after this
            // block, or the element is incomplete.
            using (var documentWriter = document.CreateNavigator().AppendChild())
            {
                WriteMetadataElement(documentWriter, metadata, id);
            }

            // Signs the root and puts the Signature inside it before anything reaches the caller's
            // writer.
            Sign(document.DocumentElement, metadata.SigningCredentials, id);
            // Writes only the element, with no XML declaration.
            document.DocumentElement.WriteTo(writer);
        }

        /// <summary>
        /// Called on each element after its own start tag, so a subclass can add attributes. The
        /// type argument is the element's model type, for example EntityDescriptor.
        /// </summary>
        protected virtual void WriteCustomAttributes<T>(XmlWriter writer, T source)
        {
        }

        private void WriteMetadataElement(XmlWriter writer, MetadataBase metadata, string id)
        {
            // Only EntityDescriptor is written; any other MetadataBase throws.
            if (metadata is not EntityDescriptor entityDescriptor)
            {
                throw new MetadataSerializationException($"Unsupported metadata type '{metadata.GetType().Name}'");
            }

            WriteEntityDescriptor(writer, entityDescriptor, id);
        }

        private void WriteEntityDescriptor(XmlWriter writer, EntityDescriptor entityDescriptor, string id)
        {
            // entityID is required; a null EntityId and an empty Id both throw before anything is
            // written.
            if (string.IsNullOrEmpty(entityDescriptor.EntityId?.Id))
            {
                throw new MetadataSerializationException("An EntityDescriptor must have an entity ID");
            }

            writer.WriteStartElement(Prefix, "EntityDescriptor", Namespace);
            writer.WriteAttributeString("entityID", entityDescriptor.EntityId.Id);
            // Written only when signing; the signature's "#id" reference points at this attribute.
            writer.WriteAttributeIfPresent("ID", null, id);
            // Custom attributes must come before any child element, because XmlWriter cannot add
            // attributes once content has started.
            WriteCustomAttributes(writer, entityDescriptor);

            // Role descriptors, then Organization, then ContactPerson: the schema's order for
            // these children.
            foreach (var roleDescriptor in entityDescriptor.RoleDescriptors)
            {
                switch (roleDescriptor)
                {
                    case IdentityProviderSingleSignOnDescriptor idpDescriptor:
                        WriteIdpSsoDescriptor(writer, idpDescriptor);
                        break;
                    case ServiceProviderSingleSignOnDescriptor spDescriptor:
                        WriteSpSsoDescriptor(writer, spDescriptor);
                        break;
                    default:
                        // Throws after the start tag; in the unsigned path the part already
                        // written stays in the caller's writer.
                        throw new MetadataSerializationException($"Unsupported role descriptor '{roleDescriptor.GetType().Name}'");
                }
            }

            if (entityDescriptor.Organization != null)
            {
                WriteOrganization(writer, entityDescriptor.Organization);
            }

            foreach (var contact in entityDescriptor.Contacts)
            {
                WriteContactPerson(writer, contact);
            }

            writer.WriteEndElement();
        }

        private void WriteIdpSsoDescriptor(XmlWriter writer, IdentityProviderSingleSignOnDescriptor descriptor)
        {
            writer.WriteStartElement(Prefix, "IDPSSODescriptor", Namespace);
            WriteRoleAttributes(writer, descriptor);
            // Written only when true, so false leaves the attribute out.
            if (descriptor.WantAuthenticationRequestsSigned)
            {
                writer.WriteAttributeIfPresent("WantAuthnRequestsSigned", null, true);
            }

            WriteCustomAttributes(writer, descriptor);
            // The shared children come before this role's own endpoints, as the schema orders
            // them.
            WriteSsoDescriptorElements(writer, descriptor);

            foreach (var endpoint in descriptor.SingleSignOnServices)
            {
                WriteEndpoint(writer, "SingleSignOnService", endpoint);
            }

            writer.WriteEndElement();
        }

        private void WriteSpSsoDescriptor(XmlWriter writer, ServiceProviderSingleSignOnDescriptor descriptor)
        {
            writer.WriteStartElement(Prefix, "SPSSODescriptor", Namespace);
            WriteRoleAttributes(writer, descriptor);
            writer.WriteAttributeIfPresent("AuthnRequestsSigned", null, descriptor.AuthenticationRequestsSigned);
            writer.WriteAttributeIfPresent("WantAssertionsSigned", null, descriptor.WantAssertionsSigned);
            WriteCustomAttributes(writer, descriptor);
            WriteSsoDescriptorElements(writer, descriptor);

            // Written in the order the dictionary's Values enumerate, not sorted by index.
            foreach (var endpoint in descriptor.AssertionConsumerServices.Values)
            {
                WriteEndpoint(writer, "AssertionConsumerService", endpoint);
            }

            writer.WriteEndElement();
        }

        private static void WriteRoleAttributes(XmlWriter writer, RoleDescriptor descriptor)
        {
            // Space-separated list; absolute URIs use AbsoluteUri and relative ones their
            // ToString. An empty set writes an empty attribute.
            writer.WriteAttributeString("protocolSupportEnumeration",
                string.Join(" ", descriptor.ProtocolsSupported.Select(x => x.IsAbsoluteUri ? x.AbsoluteUri : x.ToString())));
        }

        /// <summary>
        /// The children every SSO role shares, in schema order: keys, artifact resolution and
        /// logout endpoints, then name identifier formats.
        /// </summary>
        private void WriteSsoDescriptorElements(XmlWriter writer, SingleSignOnDescriptor descriptor)
        {
            foreach (var key in descriptor.Keys)
            {
                WriteKeyDescriptor(writer, key);
            }

            foreach (var endpoint in descriptor.ArtifactResolutionServices.Values)
            {
                WriteEndpoint(writer, "ArtifactResolutionService", endpoint);
            }

            foreach (var endpoint in descriptor.SingleLogoutServices)
            {
                WriteEndpoint(writer, "SingleLogoutService", endpoint);
            }

            foreach (var format in descriptor.NameIdentifierFormats)
            {
                writer.WriteElementString(Prefix, "NameIDFormat", Namespace, format.IsAbsoluteUri ? format.AbsoluteUri : format.ToString());
            }
        }

        private void WriteKeyDescriptor(XmlWriter writer, KeyDescriptor keyDescriptor)
        {
            writer.WriteStartElement(Prefix, "KeyDescriptor", Namespace);
            // Unspecified leaves out "use", which in SAML metadata means the key serves both
            // purposes; every value other than Signing is written as encryption.
            if (keyDescriptor.Use != KeyType.Unspecified)
            {
                writer.WriteAttributeString("use", keyDescriptor.Use == KeyType.Signing ? "signing" : "encryption");
            }

            WriteCustomAttributes(writer, keyDescriptor);
            // KeyInfo comes last, after the custom attributes, because it is child content.
            DSigSerializer.Default.WriteKeyInfo(writer, keyDescriptor.KeyInfo);
            writer.WriteEndElement();
        }

        private void WriteEndpoint(XmlWriter writer, string elementName, ProtocolEndpoint endpoint)
        {
            // Both are required; checked before the start tag so that no half-written element is
            // left.
            if (endpoint.Binding == null || endpoint.Location == null)
            {
                throw new MetadataSerializationException($"{elementName} must have a Binding and a Location");
            }

            writer.WriteStartElement(Prefix, elementName, Namespace);
            writer.WriteAttributeIfPresent("Binding", null, endpoint.Binding);
            writer.WriteAttributeIfPresent("Location", null, endpoint.Location);
            if (endpoint is IndexedEndpoint indexedEndpoint)
            {
                // Always written for an indexed endpoint; XmlConvert gives culture-independent
                // digits, e.g. 1000 rather than "1,000".
                writer.WriteAttributeString("index", XmlConvert.ToString(indexedEndpoint.Index));
                writer.WriteAttributeIfPresent("isDefault", null, indexedEndpoint.IsDefault);
            }

            WriteCustomAttributes(writer, endpoint);
            writer.WriteEndElement();
        }

        private void WriteOrganization(XmlWriter writer, Organization organization)
        {
            writer.WriteStartElement(Prefix, "Organization", Namespace);
            WriteCustomAttributes(writer, organization);
            foreach (var name in organization.Names)
            {
                WriteLocalized(writer, "OrganizationName", name.Language, name.Name);
            }

            foreach (var displayName in organization.DisplayNames)
            {
                WriteLocalized(writer, "OrganizationDisplayName", displayName.Language, displayName.Name);
            }

            foreach (var url in organization.Urls)
            {
                // A null Uri writes an element with empty content.
                WriteLocalized(writer, "OrganizationURL", url.Language, url.Uri?.IsAbsoluteUri == true ? url.Uri.AbsoluteUri : url.Uri?.ToString());
            }

            writer.WriteEndElement();
        }

        private static void WriteLocalized(XmlWriter writer, string elementName, CultureInfo language, string value)
        {
            writer.WriteStartElement(Prefix, elementName, Namespace);
            // xml:lang is always written; a null language, like the invariant culture, gives an
            // empty value.
            writer.WriteAttributeString("xml", "lang", XmlNamespace, language?.Name ?? string.Empty);
            writer.WriteString(value);
            writer.WriteEndElement();
        }

        private void WriteContactPerson(XmlWriter writer, ContactPerson contact)
        {
            // contactType is required; Unspecified throws before the start tag.
            if (contact.Type == ContactType.Unspecified)
            {
                throw new MetadataSerializationException("A ContactPerson must have a contact type");
            }

            writer.WriteStartElement(Prefix, "ContactPerson", Namespace);
            // The enum name, lowercased, is written as is, so names must match the schema's
            // contactType values once lowercased.
            writer.WriteAttributeString("contactType", contact.Type.ToString().ToLowerInvariant());
            WriteCustomAttributes(writer, contact);
            // Company, GivenName, SurName, EmailAddress, TelephoneNumber: the schema's order.
            writer.WriteElementIfPresent(Prefix, "Company", Namespace, contact.Company);
            writer.WriteElementIfPresent(Prefix, "GivenName", Namespace, contact.GivenName);
            writer.WriteElementIfPresent(Prefix, "SurName", Namespace, contact.Surname);
            foreach (var email in contact.EmailAddresses)
            {
                writer.WriteElementIfPresent(Prefix, "EmailAddress", Namespace, email);
            }

            foreach (var telephone in contact.TelephoneNumbers)
            {
                writer.WriteElementIfPresent(Prefix, "TelephoneNumber", Namespace, telephone);
            }

            writer.WriteEndElement();
        }

        private static void Sign(XmlElement element, SigningCredentials credentials, string id)
        {
            // Only an X509SecurityKey whose certificate has an RSA private key can sign; every
            // other key throws below.
            var certificate = (credentials.Key as X509SecurityKey)?.Certificate;
            var key = certificate?.GetRSAPrivateKey();
            if (key == null)
            {
                throw new MetadataSerializationException("Metadata signing needs a certificate with an RSA private key");
            }

            // SignedXml built on the element resolves the "#id" reference against its ID
            // attribute.
            var signedXml = new SignedXml(element) { SigningKey = key };
            // Exclusive canonicalization, so namespace declarations around the element do not
            // change the signature once the element is copied into another document.
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = ToXmlDsigUri(credentials.Algorithm);

            var reference = new Reference("#" + id) { DigestMethod = ToXmlDsigUri(credentials.Digest) };
            // The enveloped transform leaves the Signature out of the digest, which is what lets
            // it be placed inside the signed element afterwards.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);

            signedXml.KeyInfo = new System.Security.Cryptography.Xml.KeyInfo();
            // Embeds the certificate so that readers of the metadata can check the signature
            // without another source for the key.
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));

            signedXml.ComputeSignature();

            // The schema puts ds:Signature before every other child.
            element.PrependChild(element.OwnerDocument.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>
        /// Maps the short algorithm names of SigningCredentials to XML-DSig URIs; URIs pass
        /// through unchanged.
        /// </summary>
        private static string ToXmlDsigUri(string algorithm)
        {
            // Only the RSA-SHA256 and SHA-256 short names are mapped; every other value, short
            // name or URI, reaches SignedXml unchanged.
            return algorithm switch
            {
                SecurityAlgorithms.RsaSha256 => SignedXml.XmlDsigRSASHA256Url,
                SecurityAlgorithms.Sha256 => SignedXml.XmlDsigSHA256Url,
                _ => algorithm
            };
        }
    }
}
