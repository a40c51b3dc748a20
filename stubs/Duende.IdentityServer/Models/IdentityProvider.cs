// Stand-in for IdentityServer's dynamic identity provider records and their names.
namespace Duende.IdentityServer.Models;

/// <summary>
/// A stored external identity provider: its scheme, type and a property bag for the type's settings.
/// </summary>
public class IdentityProvider
{
    public IdentityProvider(string type)
    {
        this.Type = type ?? throw new ArgumentNullException(nameof(type));
    }

    /// <summary>
    /// Copies the common fields and the property bag of another record of the same type.
    /// </summary>
    public IdentityProvider(string type, IdentityProvider other) : this(type)
    {
        ArgumentNullException.ThrowIfNull(other);
        this.Scheme = other.Scheme;
        this.DisplayName = other.DisplayName;
        this.Enabled = other.Enabled;
        this.Properties = new Dictionary<string, string>(other.Properties);
    }

    public string Scheme { get; set; }

    public string DisplayName { get; set; }

    public bool Enabled { get; set; } = true;

    public string Type { get; set; }

    public Dictionary<string, string> Properties { get; set; } = new();

    /// <summary>
    /// Reads or writes one property; an absent property reads as null.
    /// </summary>
    protected string this[string name]
    {
        get => this.Properties.TryGetValue(name, out var value) ? value : null;
        set => this.Properties[name] = value;
    }
}

/// <summary>
/// The name fields of an identity provider record.
/// </summary>
public class IdentityProviderName
{
    public string Scheme { get; set; }

    public string DisplayName { get; set; }

    public bool Enabled { get; set; }
}
