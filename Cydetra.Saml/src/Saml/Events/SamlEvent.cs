namespace Cydetra.Saml.Events;

/// <summary>
/// Base of the events the identity provider raises.
/// </summary>
public abstract class SamlEvent
{
    protected SamlEvent(string name)
    {
        this.Name = name;
    }

    public string Name { get; set; }
}

/// <summary>
/// A SAML response was issued to a service provider.
/// </summary>
public class SamlTokenIssuedSuccessEvent : SamlEvent
{
    public SamlTokenIssuedSuccessEvent(string clientId, string clientName, string endpoint, string subjectId)
        : base("SAML Token Issued Success")
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
        this.SubjectId = subjectId;
    }

    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string Endpoint { get; set; }
    public string SubjectId { get; set; }
}

/// <summary>
/// A sign-on request could not be answered with a SAML response.
/// </summary>
public class SamlTokenIssuedFailureEvent : SamlEvent
{
    public SamlTokenIssuedFailureEvent(string clientId, string clientName, string endpoint, string subjectId, string error, string errorDescription)
        : base("SAML Token Issued Failure")
    {
        this.ClientId = clientId;
        this.ClientName = clientName;
        this.Endpoint = endpoint;
        this.SubjectId = subjectId;
        this.Error = error;
        this.ErrorDescription = errorDescription;
    }

    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string Endpoint { get; set; }
    public string SubjectId { get; set; }
    public string Error { get; set; }
    public string ErrorDescription { get; set; }
}

/// <summary>
/// An endpoint failed with an exception.
/// </summary>
public class SamlUnhandledExceptionEvent : SamlEvent
{
    public SamlUnhandledExceptionEvent(Exception exception) : base("SAML Unhandled Exception")
    {
        this.Exception = exception ?? throw new ArgumentNullException(nameof(exception));
    }

    public Exception Exception { get; }
}
