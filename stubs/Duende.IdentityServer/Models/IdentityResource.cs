// Stand-in for IdentityServer's identity resource: a named scope and the user claim types it releases.
namespace Duende.IdentityServer.Models;

/// <summary>
/// A scope naming user claims.
/// </summary>
public class IdentityResource
{
    public IdentityResource()
    {
    }

    public IdentityResource(string name, IEnumerable<string> userClaims)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.UserClaims = userClaims?.ToList() ?? throw new ArgumentNullException(nameof(userClaims));
    }

    public string Name { get; set; }

    public bool Enabled { get; set; } = true;

    public ICollection<string> UserClaims { get; set; } = new HashSet<string>();
}
