namespace Cydetra.Saml.Models
{
    /// <summary>
    /// What RequestedAuthenticationContext.ContextClassReferenceValidator decides on: the requested
    /// context, the response and the context class of its authentication statement.
    /// </summary>
    public class ResponseAuthnStatementContext
    {
        public ResponseAuthnStatementContext(RequestedAuthenticationContext requestedAuthenticationContext, SamlResponse samlResponse, Uri contextClassReference)
        {
            RequestedAuthenticationContext = requestedAuthenticationContext ?? throw new ArgumentNullException(nameof(requestedAuthenticationContext));
            SamlResponse = samlResponse ?? throw new ArgumentNullException(nameof(samlResponse));
            ContextClassReference = contextClassReference;
        }

        public RequestedAuthenticationContext RequestedAuthenticationContext { get; }

        public SamlResponse SamlResponse { get; }

        public Uri ContextClassReference { get; }
    }
}
