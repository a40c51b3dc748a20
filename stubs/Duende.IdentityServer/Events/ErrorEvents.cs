// Stand-in for IdentityServer's error events: unhandled exceptions and invalid client or provider configuration.
namespace Duende.IdentityServer.Events;

public class UnhandledExceptionEvent : Event
{
    public UnhandledExceptionEvent(Exception ex)
        : base("Error", "Unhandled Exception", EventTypes.Error, ex?.Message)
    {
        this.Details = ex?.ToString();
    }

    public string Details { get; set; }
}

public class InvalidClientConfigurationEvent : Event
{
    public InvalidClientConfigurationEvent(string clientId, string errorMessage)
        : base("Error", "Invalid Client Configuration", EventTypes.Error, errorMessage)
    {
        this.ClientId = clientId;
    }

    public string ClientId { get; set; }
}

public class InvalidIdentityProviderConfiguration : Event
{
    public InvalidIdentityProviderConfiguration(string scheme, string errorMessage)
        : base("Error", "Invalid IdentityProvider Configuration", EventTypes.Error, errorMessage)
    {
        this.Scheme = scheme;
    }

    public string Scheme { get; set; }
}
