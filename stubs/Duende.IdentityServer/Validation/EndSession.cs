// Stand-in for IdentityServer's end-session (logout) request validation: its interface, result and validated request.
using System.Collections.Specialized;
using System.Security.Claims;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;

namespace Duende.IdentityServer.Validation;

/// <summary>
/// Validates an end-session request for the signed-in user.
/// </summary>
public interface IEndSessionRequestValidator
{
    Task<EndSessionValidationResult> ValidateAsync(NameValueCollection parameters, ClaimsPrincipal subject);
}

/// <summary>
/// The outcome of validating an end-session request.
/// </summary>
public class EndSessionValidationResult
{
    public bool IsError { get; set; }

    public string Error { get; set; }

    public string ErrorDescription { get; set; }

    public ValidatedEndSessionRequest ValidatedRequest { get; set; }
}

/// <summary>
/// An end-session request: the user signing out, the requesting client and the clients of the user's session.
/// </summary>
public class ValidatedEndSessionRequest
{
    public Client Client { get; set; }

    public ClaimsPrincipal Subject { get; set; }

    public IEnumerable<string> ClientIds { get; set; }
}

/// <summary>
/// Validates a logout with no protocol parameters (the only form the SAML plug-in sends): the request is the
/// given user with the clients of the current session. Parameters are not read.
/// </summary>
public class EndSessionRequestValidator : IEndSessionRequestValidator
{
    private readonly IUserSession userSession;

    public EndSessionRequestValidator(IUserSession userSession)
    {
        this.userSession = userSession ?? throw new ArgumentNullException(nameof(userSession));
    }

    public async Task<EndSessionValidationResult> ValidateAsync(NameValueCollection parameters, ClaimsPrincipal subject)
    {
        var request = new ValidatedEndSessionRequest { Subject = subject };
        if (subject?.Identity?.IsAuthenticated == true)
        {
            request.ClientIds = await this.userSession.GetClientListAsync();
        }

        return new EndSessionValidationResult { ValidatedRequest = request };
    }
}
