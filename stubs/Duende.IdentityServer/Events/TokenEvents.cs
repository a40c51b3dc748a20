// Stand-in for IdentityServer's events about tokens: issued, refused, revoked and introspected.
namespace Duende.IdentityServer.Events;

/// <summary>
/// A token was issued to a client.
/// </summary>
public class TokenIssuedSuccessEvent : Event
{
    protected TokenIssuedSuccessEvent()
        : base("Token", "Token Issued Success", EventTypes.Success)
    {
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }

    public string SubjectId { get; set; }
}

/// <summary>
/// A token request was refused.
/// </summary>
public class TokenIssuedFailureEvent : Event
{
    protected TokenIssuedFailureEvent()
        : base("Token", "Token Issued Failure", EventTypes.Failure)
    {
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Endpoint { get; set; }

    public string SubjectId { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }
}

/// <summary>
/// A client revoked a token.
/// </summary>
public class TokenRevokedSuccessEvent : Event
{
    public TokenRevokedSuccessEvent(string clientId, string clientName)
        : base("Token", "Token Revoked Success", EventTypes.Success)
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
    }

    public string ClientId { get; set; }

    public string ClientName { get; set; }
}

/// <summary>
/// An API introspected a token.
/// </summary>
public class TokenIntrospectionSuccessEvent : Event
{
    public TokenIntrospectionSuccessEvent(string apiName)
        : base("Token", "Token Introspection Success", EventTypes.Success)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}

/// <summary>
/// A token introspection failed.
/// </summary>
public class TokenIntrospectionFailureEvent : Event
{
    public TokenIntrospectionFailureEvent(string apiName, string errorMessage)
        : base("Token", "Token Introspection Failure", EventTypes.Failure, errorMessage)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}
