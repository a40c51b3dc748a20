// Stand-in for IdentityServer's EF entity of a dynamic identity provider row (the type's settings as JSON).
namespace Duende.IdentityServer.EntityFramework.Entities;

/// <summary>
/// A row of the IdentityProviders table.
/// </summary>
public class IdentityProvider
{
    public int Id { get; set; }

    public string Scheme { get; set; }

    public string DisplayName { get; set; }

    public bool Enabled { get; set; } = true;

    public string Type { get; set; }

    /// <summary>
    /// The model's property bag as a JSON object.
    /// </summary>
    public string Properties { get; set; }
}
