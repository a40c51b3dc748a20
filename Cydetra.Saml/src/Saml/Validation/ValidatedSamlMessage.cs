using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Validation;

/// <summary>
///  Contains the validated SAMLMessage.
/// </summary>
public class ValidatedSamlMessage
{
    /// <summary>
    /// All the non saml parameters to the received message
    /// </summary>
    public NameValueCollection Raw { get; set; }

    /// <summary>
    /// Gets the raw URL (for signing out or redirect)
    /// </summary>
    public string RawUrl { get; set; }

    /// <summary>
    /// Copied through from the incoming message. Validation does not interpret it.
    /// </summary>
    public string RelayState { get; set; }

    public string SignatureAlgorithm { get; set; }

    public string Signature { get; set; }

    public string BindingType { get; set; }

    /// <summary>The Saml entity Id</summary>
    public string EntityId { get; set; }
    /// <summary>The landing URL of the site active as a consequence of the message</summary>
    public string RootUrl { get; set; }

    public IdentityProvider IdentityProvider { get; set; }

    /// <summary>
    /// Not populated by SamlMessageValidationResult; it stays null unless set elsewhere.
    /// </summary>
    public SamlClient Client { get; set; }

    /// <summary>
    /// Gets the claims received from the Identity Provider
    /// </summary>
    public ClaimsPrincipal Subject { get; set; }

    /// <summary>
    /// Security Token Subject, that includes the SubjectNameIdentifier and SubjectNameIdentifierFormat properties.
    /// </summary>
    public Saml2Subject RequestedSubject { get; set; }

    /// <summary>
    /// The unvalidated message as received.
    /// </summary>
    public string RawSamlMessage { get; set; }

    public string DecodedRawSamlMessage { get; set; }

    /// <summary>
    /// Not set by the result constructors shown, so it is null unless a later step assigns it.
    /// </summary>
    public ServiceProvider ServiceProvider { get; set; }

    public Service ResponseDestination { get; set; }

    /// <summary>
    /// For SSO responses this is the SamlResponse from which Subject was built.
    /// </summary>
    public SamlMessage Message { get; set; }
}
