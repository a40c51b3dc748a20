// Stand-in for IdentityServer's messages passed to the host's pages (error, logout) and their store envelope.
using Duende.IdentityServer.Validation;

namespace Duende.IdentityServer.Models;

/// <summary>
/// A message with the time it was made, as kept by a message store.
/// </summary>
public class Message<TModel>
{
    public Message()
    {
    }

    public Message(TModel data, DateTime now)
    {
        this.Data = data;
        this.Created = now.Ticks;
    }

    public long Created { get; set; }

    public TModel Data { get; set; }
}

/// <summary>
/// An error shown by the host's error page.
/// </summary>
public class ErrorMessage
{
    public string RequestId { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }
}

/// <summary>
/// What the host's logout page needs of an end-session request: who signs out and which clients to tell.
/// </summary>
public class LogoutMessage
{
    public LogoutMessage()
    {
    }

    public LogoutMessage(ValidatedEndSessionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        this.ClientId = request.Client?.ClientId;
        this.SubjectId = request.Subject?.FindFirst("sub")?.Value;
        this.ClientIds = request.ClientIds;
    }

    public string ClientId { get; set; }

    public string SubjectId { get; set; }

    public IEnumerable<string> ClientIds { get; set; }
}

/// <summary>
/// The logout request as the host's logout page sees it.
/// </summary>
public class LogoutRequest
{
    public string ClientId { get; set; }

    public IEnumerable<string> ClientIds { get; set; }

    public string SubjectId { get; set; }

    public string SessionId { get; set; }
}

/// <summary>
/// The request a return URL stands for, as the host's login page sees it.
/// </summary>
public class AuthorizationRequest
{
    public Client Client { get; set; }

    public string RedirectUri { get; set; }
}
