// Stand-in for IdentityServer's options: the issuer, the host's page URLs and the dynamic provider types.
namespace Duende.IdentityServer.Configuration;

/// <summary>
/// The host's settings, set through AddIdentityServer(options => ...) or Configure&lt;IdentityServerOptions&gt;, and
/// resolvable both as IOptions&lt;IdentityServerOptions&gt; and as IdentityServerOptions.
/// </summary>
public class IdentityServerOptions
{
    /// <summary>
    /// The issuer name; when unset, the base URL of the request.
    /// </summary>
    public string IssuerUri { get; set; }

    public UserInteractionOptions UserInteraction { get; set; } = new();

    public DynamicProviderOptions DynamicProviders { get; set; } = new();
}

/// <summary>
/// Where the host's login, logout and error pages are, and the query parameters they are passed.
/// </summary>
public class UserInteractionOptions
{
    public string LoginUrl { get; set; } = "/account/login";

    public string LoginReturnUrlParameter { get; set; } = "returnUrl";

    public string LogoutUrl { get; set; } = "/account/logout";

    public string LogoutIdParameter { get; set; } = "logoutId";

    public string ErrorUrl { get; set; } = "/home/error";

    public string ErrorIdParameter { get; set; } = "errorId";
}
