// Stand-in for IdentityServer's events about users: sign-in, sign-out, consent and revoked grants.
namespace Duende.IdentityServer.Events;

/// <summary>
/// A user signed in.
/// </summary>
public class UserLoginSuccessEvent : Event
{
    public UserLoginSuccessEvent(string username, string subjectId, string name, bool interactive = true, string clientId = null)
        : base("Authentication", "User Login Success", EventTypes.Success)
    {
        this.Username = username;
        this.SubjectId = subjectId;
        this.DisplayName = name;
        this.Endpoint = interactive ? "UI" : "Token";
        this.ClientId = clientId;
    }

    public string Username { get; set; }

    public string SubjectId { get; set; }

    public string DisplayName { get; set; }

    public string Endpoint { get; set; }

    public string ClientId { get; set; }
}

/// <summary>
/// A user failed to sign in.
/// </summary>
public class UserLoginFailureEvent : Event
{
    public UserLoginFailureEvent(string username, string error, bool interactive = true, string clientId = null)
        : base("Authentication", "User Login Failure", EventTypes.Failure, error)
    {
        this.Username = username;
        this.Endpoint = interactive ? "UI" : "Token";
        this.ClientId = clientId;
    }

    public string Username { get; set; }

    public string Endpoint { get; set; }

    public string ClientId { get; set; }
}

/// <summary>
/// A user signed out.
/// </summary>
public class UserLogoutSuccessEvent : Event
{
    public UserLogoutSuccessEvent(string subjectId, string name)
        : base("Authentication", "User Logout Success", EventTypes.Success)
    {
        this.SubjectId = subjectId;
        this.DisplayName = name;
    }

    public string SubjectId { get; set; }

    public string DisplayName { get; set; }
}

/// <summary>
/// A user granted a client consent.
/// </summary>
public class ConsentGrantedEvent : Event
{
    public ConsentGrantedEvent(string subjectId, string clientId)
        : base("Grants", "Consent granted", EventTypes.Information)
    {
        this.SubjectId = subjectId;
        this.ClientId = clientId;
    }

    public string SubjectId { get; set; }

    public string ClientId { get; set; }
}

/// <summary>
/// A user denied a client consent.
/// </summary>
public class ConsentDeniedEvent : Event
{
    public ConsentDeniedEvent(string subjectId, string clientId)
        : base("Grants", "Consent denied", EventTypes.Information)
    {
        this.SubjectId = subjectId;
        this.ClientId = clientId;
    }

    public string SubjectId { get; set; }

    public string ClientId { get; set; }
}

/// <summary>
/// A user revoked a client's grants.
/// </summary>
public class GrantsRevokedEvent : Event
{
    public GrantsRevokedEvent(string subjectId, string clientId)
        : base("Grants", "Grants revoked", EventTypes.Information)
    {
        this.SubjectId = subjectId;
        this.ClientId = clientId;
    }

    public string SubjectId { get; set; }

    public string ClientId { get; set; }
}
