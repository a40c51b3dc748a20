using System;
using System.Collections.Generic;

namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Represents information about a SAML attribute.
    /// </summary>
    public class SamlAttribute
    {
        /// <summary>
        /// Gets or sets the attribute values.
        /// </summary>
        public IEnumerable<SamlAttributeValue> AttributeValues { get; set; } = new SamlAttributeValue[0];

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlAttribute"/> class.
        /// </summary>
        /// <param name="name">The SAML attribute name.</param>
        /// <exception cref="ArgumentNullException">Thrown if parameter name is not provided</exception>
        public SamlAttribute(string name)
        {
            // Null, empty and whitespace-only names all throw ArgumentNullException. Name has no
            // setter, so this is the only place it is assigned and it is never blank.
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            Name = name;
        }

        /// <summary>
        /// Gets the name of this SAML attribute.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets or sets the name format.
        /// </summary>
        public string NameFormat { get; set; }

        /// <summary>
        /// Gets or sets the friendly name.
        /// </summary>
        public string FriendlyName { get; set; }
    }
}
