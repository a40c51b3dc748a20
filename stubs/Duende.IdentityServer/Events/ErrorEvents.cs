// Stand-in for IdentityServer's error events: unhandled exceptions and invalid client or provider configuration.
namespace Duende.IdentityServer.Events;

/// <summary>
/// An exception nobody handled.
/// </summary>
public class UnhandledExceptionEvent : Event
{
    public UnhandledExceptionEvent(Exception ex)
        : base("Error", "Unhandled Exception", EventTypes.Error, ex?.Message)
    {
        this.Details = ex?.ToString();
    }

    public string Details { get; set; }
}

/// <summary>
/// A client's configuration is invalid.
/// </summary>
public class InvalidClientConfigurationEvent : Event
{
    public InvalidClientConfigurationEvent(string clientId, string errorMessage)
        : base("Error", "Invalid Client Configuration", EventTypes.Error, errorMessage)
    {
        this.ClientId = clientId;
    }

    public string ClientId { get; set; }
}

/// <summary>
/// A dynamic identity provider's configuration is invalid.
/// </summary>
public class InvalidIdentityProviderConfiguration : Event
{
    public InvalidIdentityProviderConfiguration(string scheme, string errorMessage)
        : base("Error", "Invalid IdentityProvider Configuration", EventTypes.Error, errorMessage)
    {
        this.Scheme = scheme;
    }

    public string Scheme { get; set; }
}
