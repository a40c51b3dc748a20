using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Models;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Generators;

/// <summary>
/// The user must sign in when nobody is signed in, when the host says the user is no longer active,
/// or when the request forces authentication and the user signed in before the request was made.
/// </summary>
public abstract class SamlBaseSingleSignOnInteractionGenerator : ISamlSingleSignOnInteractionGenerator
{
    private readonly IHttpContextAccessor accessor;
    private readonly SamlIdpOptions options;
    private readonly ILogger<ISamlSingleSignOnInteractionGenerator> logger;

    protected SamlBaseSingleSignOnInteractionGenerator(IHttpContextAccessor accessor, SamlIdpOptions options, ILogger<ISamlSingleSignOnInteractionGenerator> logger)
    {
        this.accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SamlInteractionResponse> ProcessInteraction(ValidatedSamlMessage request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        // The stored request's subject comes first, so a request returning from login is judged on
        // the user it carries. Otherwise the current HTTP user is used.
        var subject = request.Subject ?? this.accessor.HttpContext?.User;
        if (!subject.IsAuthenticated())
        {
            this.logger.LogDebug("No user is signed in: showing the login page");
            return new SamlInteractionResponse { IsLogin = true };
        }

        // The checks run in order, and the first one that fails sends the user to log in.
        if (!await this.IsActiveUser(subject, request.Client))
        {
            this.logger.LogDebug("The user is not active: showing the login page");
            return new SamlInteractionResponse { IsLogin = true };
        }

        // ForceAuthn is honoured only when the message is a SamlRequest.
        if (request.Message is SamlRequest { ForceAuthentication: true } samlRequest && !this.SignedInAfter(subject, samlRequest.IssueInstant))
        {
            this.logger.LogDebug("The request forces authentication: showing the login page");
            return new SamlInteractionResponse { IsLogin = true };
        }

        return new SamlInteractionResponse();
    }

    /// <summary>
    /// Whether the host lets the user sign in to this client.
    /// </summary>
    protected abstract Task<bool> IsActiveUser(ClaimsPrincipal subject, SamlClient client);

    private bool SignedInAfter(ClaimsPrincipal subject, string issueInstant)
    {
        var authTime = subject.FindFirst("auth_time")?.Value;
        // A missing or unparsable auth_time or IssueInstant counts as "not signed in after". The
        // user is then asked to log in again.
        if (!long.TryParse(authTime, out var seconds) || !DateTime.TryParse(issueInstant, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var requestTime))
        {
            return false;
        }

        // auth_time is in Unix seconds and the tolerance is in seconds. Example: sign-in at
        // 10:00:00 with tolerance 60 passes for an IssueInstant up to 10:01:00.
        return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.AddSeconds(this.options.TimeComparisonTolerance) >= requestTime;
    }
}
