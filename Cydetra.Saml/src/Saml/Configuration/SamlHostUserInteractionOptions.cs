namespace Cydetra.Saml.Configuration;

/// <summary>
/// The host's login, logout and error pages and the query parameters they read.
/// </summary>
public class SamlHostUserInteractionOptions
{
    /// <summary>
    /// The login page, where a sign-on request sends a user who must sign in.
    /// </summary>
    public string LoginUrl { get; set; }

    /// <summary>
    /// The query parameter of the login page that carries the URL to return to after login.
    /// </summary>
    public string LoginReturnUrlParameter { get; set; }

    /// <summary>
    /// The logout page, where single logout sends the user; logout fails without it.
    /// </summary>
    public string LogoutUrl { get; set; }

    /// <summary>
    /// The query parameter of the logout page that carries the logout id.
    /// </summary>
    public string LogoutIdParameter { get; set; }

    /// <summary>
    /// The error page, where a failed request sends the browser; without it the answer is 400 Bad Request.
    /// </summary>
    public string ErrorUrl { get; set; }

    /// <summary>
    /// The query parameter of the error page that carries the id of the stored error.
    /// </summary>
    public string ErrorIdParameter { get; set; }
}
