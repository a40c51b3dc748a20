// Stand-in for IdentityServer's events about API, client, backchannel and device authentication.
namespace Duende.IdentityServer.Events;

/// <summary>
/// An API authenticated at an endpoint.
/// </summary>
public class ApiAuthenticationSuccessEvent : Event
{
    public ApiAuthenticationSuccessEvent(string apiName)
        : base("Authentication", "API Authentication Success", EventTypes.Success)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}

/// <summary>
/// An API failed to authenticate at an endpoint.
/// </summary>
public class ApiAuthenticationFailureEvent : Event
{
    public ApiAuthenticationFailureEvent(string apiName, string message)
        : base("Authentication", "API Authentication Failure", EventTypes.Failure, message)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}

/// <summary>
/// A client authenticated at an endpoint.
/// </summary>
public class ClientAuthenticationSuccessEvent : Event
{
    public ClientAuthenticationSuccessEvent(string clientId)
        : base("Authentication", "Client Authentication Success", EventTypes.Success)
    {
        this.ClientId = clientId;
    }

    public string ClientId { get; set; }
}

/// <summary>
/// A client failed to authenticate at an endpoint.
/// </summary>
public class ClientAuthenticationFailureEvent : Event
{
    public ClientAuthenticationFailureEvent(string clientId, string message)
        : base("Authentication", "Client Authentication Failure", EventTypes.Failure, message)
    {
        this.ClientId = clientId;
    }

    public string ClientId { get; set; }
}

/// <summary>
/// A backchannel authentication request was accepted.
/// </summary>
public class BackchannelAuthenticationSuccessEvent : Event
{
    public BackchannelAuthenticationSuccessEvent(string clientId, string clientName, string endpoint)
        : base("BackchannelAuthentication", "Backchannel Authentication Success", EventTypes.Success)
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }
}

/// <summary>
/// A backchannel authentication request was refused.
/// </summary>
public class BackchannelAuthenticationFailureEvent : Event
{
    public BackchannelAuthenticationFailureEvent(string clientId, string clientName, string endpoint, string error)
        : base("BackchannelAuthentication", "Backchannel Authentication Failure", EventTypes.Failure, error)
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }
}

/// <summary>
/// A device authorization request was accepted.
/// </summary>
public class DeviceAuthorizationSuccessEvent : Event
{
    public DeviceAuthorizationSuccessEvent(string clientId, string clientName, string endpoint)
        : base("DeviceFlow", "Device Authorization Success", EventTypes.Success)
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }
}

/// <summary>
/// A device authorization request was refused.
/// </summary>
public class DeviceAuthorizationFailureEvent : Event
{
    public DeviceAuthorizationFailureEvent(string clientId, string clientName, string endpoint, string error)
        : base("DeviceFlow", "Device Authorization Failure", EventTypes.Failure, error)
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }
}
