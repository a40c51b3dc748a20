namespace Cydetra.Saml.Configuration;

/// <summary>
/// The host's login, logout and error pages and the query parameters they read.
/// </summary>
public class SamlHostUserInteractionOptions
{
    public string LoginUrl { get; set; }
    public string LoginReturnUrlParameter { get; set; }
    public string LogoutUrl { get; set; }
    public string LogoutIdParameter { get; set; }
    public string ErrorUrl { get; set; }
    public string ErrorIdParameter { get; set; }
}
