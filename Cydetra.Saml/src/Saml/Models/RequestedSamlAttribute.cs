namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Represents an attribute that is requested from an IdP.
    /// </summary>
    public class RequestedSamlAttribute : SamlAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestedSamlAttribute"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public RequestedSamlAttribute(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is required.
        /// </summary>
        /// <value>
        /// null if not specified.
        /// true if required.
        /// false if not required.
        /// </value>
        public bool? IsRequired { get; set; }
    }
}
