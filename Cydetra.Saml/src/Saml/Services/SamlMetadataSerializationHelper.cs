/*
 * Extends the metadata serializer so that a SAML entity descriptor's root element also gets the
 * saml2 namespace declaration, an optional validUntil attribute and a cacheDuration attribute,
 * written before the base class adds its own attributes.
 */
using System.Xml;
using Cydetra.IdentityModel.Metadata;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services
{
    internal class SamlMetadataSerializationHelper : MetadataSerializer
    {
        protected override void WriteCustomAttributes<T>(XmlWriter writer, T source)
        {
            // The check is on the generic argument, so it applies only when T is exactly
            // EntityDescriptor and the instance is a SamlEntityDescriptor.
            if (typeof(T) == typeof(EntityDescriptor))
            {
                var descriptor = source as SamlEntityDescriptor;
                if (descriptor != null)
                {
                    // saml 2.0 namespace
                    writer.WriteAttributeString("saml2", "http://www.w3.org/2000/xmlns/", "urn:oasis:names:tc:SAML:2.0:assertion");
                    if (descriptor.ValidUntil.HasValue)
                    {
                        writer.WriteAttributeString("validUntil", null, descriptor.ValidUntil.Value.ToSamlDateTimeString());
                    }

                    writer.WriteAttributeString("cacheDuration", null, descriptor.CacheDuration);
                }
            }

            base.WriteCustomAttributes(writer, source);
        }
    }
}
