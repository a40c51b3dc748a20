// Stand-in for IdentityServer's profile-service contexts: the claims request and the is-active question.
using System.Security.Claims;

namespace Duende.IdentityServer.Models;

/// <summary>
/// Asks the profile service for a user's claims of the requested types.
/// </summary>
public class ProfileDataRequestContext
{
    public ClaimsPrincipal Subject { get; set; }

    public IEnumerable<string> RequestedClaimTypes { get; set; }

    public Client Client { get; set; }

    public string Caller { get; set; }

    public List<Claim> IssuedClaims { get; set; } = new();
}

/// <summary>
/// Asks the profile service whether a user may still be issued tokens.
/// </summary>
public class IsActiveContext
{
    public IsActiveContext(ClaimsPrincipal subject, Client client, string caller)
    {
        this.Subject = subject ?? throw new ArgumentNullException(nameof(subject));
        this.Client = client ?? throw new ArgumentNullException(nameof(client));
        this.Caller = caller ?? throw new ArgumentNullException(nameof(caller));
    }

    public ClaimsPrincipal Subject { get; }

    public Client Client { get; }

    public string Caller { get; }

    public bool IsActive { get; set; } = true;
}
