/*
 * Extension methods on XmlWriter that write an element or attribute only when a value is present,
 * so optional fields leave no empty markup. Strings are skipped when null or empty; nullable
 * booleans and URIs are skipped when null.
 */
using System;
using System.Xml;

namespace Cydetra.IdentityModel
{
    static class XmlHelpers
    {
        public static void WriteElementIfPresent(this XmlWriter writer, string elementName, string elementNamespace, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                writer.WriteElementString(elementName, elementNamespace, value);
            }
        }

        /// <summary>
        /// Same as the overload above, but the element is written bound to the given prefix.
        /// </summary>
        public static void WriteElementIfPresent(this XmlWriter writer, string prefix, string elementName, string elementNamespace, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                writer.WriteElementString(prefix, elementName, elementNamespace, value);
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, bool? value)
        {
            if (value != null)
            {
                // XmlConvert writes the flag in XML Schema form, lowercase true or false, rather
                // than the True or False that bool.ToString gives.
                writer.WriteAttributeString(attributeName, attributeNamespace, XmlConvert.ToString((bool)value));
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                writer.WriteAttributeString(attributeName, attributeNamespace, value);
            }
        }

        public static void WriteAttributeIfPresent(this XmlWriter writer, string attributeName, string attributeNamespace, Uri value)
        {
            if (value != null)
            {
                // An absolute URI is written in its escaped AbsoluteUri form. A relative one falls
                // back to ToString, which gives the unescaped text.
                writer.WriteAttributeString(attributeName, attributeNamespace, value.IsAbsoluteUri ? value.AbsoluteUri : value.ToString());
            }
        }
    }
}
