// Stand-in for IdentityServer's events about tokens: issued, refused, revoked and introspected.
namespace Duende.IdentityServer.Events;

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

public class TokenIntrospectionSuccessEvent : Event
{
    public TokenIntrospectionSuccessEvent(string apiName)
        : base("Token", "Token Introspection Success", EventTypes.Success)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}

public class TokenIntrospectionFailureEvent : Event
{
    public TokenIntrospectionFailureEvent(string apiName, string errorMessage)
        : base("Token", "Token Introspection Failure", EventTypes.Failure, errorMessage)
    {
        this.ApiName = apiName;
    }

    public string ApiName { get; set; }
}
