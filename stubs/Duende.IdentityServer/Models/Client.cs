// Stand-in for IdentityServer's client model: the members the SAML plug-in reads (a SAML client has ProtocolType "saml2p").
namespace Duende.IdentityServer.Models;

/// <summary>
/// A client (relying party) known to the host.
/// </summary>
public class Client
{
    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string ProtocolType { get; set; } = "oidc";

    /// <summary>
    /// Scopes the client may request; the identity resources among them decide the claims it gets.
    /// </summary>
    public ICollection<string> AllowedScopes { get; set; } = new HashSet<string>();
}
