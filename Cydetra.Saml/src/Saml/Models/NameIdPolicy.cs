namespace Cydetra.Saml.Models
{
    /// <summary>
    /// Data that indicates constraints on the name identifier to be used to represent the requested subject.
    /// </summary>
    public class NameIdPolicy
    {
        /// <summary>
        /// Specifies the name identifier format to be used to represent the requested subject.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Specifies whether or not the identity provider is allowed, or permitted, to create a new identifier to represent the principal.
        /// Defaults to true.
        /// </summary>
        public bool AllowCreate { get; set; } = true;
    }
}
