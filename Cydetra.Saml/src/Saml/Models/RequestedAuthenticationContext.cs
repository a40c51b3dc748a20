namespace Cydetra.Saml.Models
{
    /// <summary>
    /// The authentication context classes requested of the identity provider, and how the one in
    /// the response is compared with them.
    /// </summary>
    public class RequestedAuthenticationContext
    {
        public ICollection<Uri> ContextClassReferences { get; set; } = new List<Uri>();

        public Comparison Comparison { get; set; }

        /// <summary>
        /// Decides Minimum, Maximum and Better comparisons; a result of false fails the response.
        /// </summary>
        public Func<ResponseAuthnStatementContext, bool?> ContextClassReferenceValidator { get; set; }
    }
}
