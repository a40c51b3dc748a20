// Stand-in for IdentityServer's end-session endpoint result: sends the browser to the host's logout page.
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Duende.IdentityServer.Endpoints.Results;

/// <summary>
/// Redirects to <see cref="UserInteractionOptions.LogoutUrl"/> (an app-relative URL is put under the request's path base).
/// </summary>
public class EndSessionResult
{
    public EndSessionResult(EndSessionValidationResult result)
    {
        this.Result = result ?? throw new ArgumentNullException(nameof(result));
    }

    public EndSessionValidationResult Result { get; }

    public Task ExecuteAsync(HttpContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        var logoutUrl = context.RequestServices.GetRequiredService<IdentityServerOptions>().UserInteraction.LogoutUrl;
        if (logoutUrl.StartsWith('/') && !logoutUrl.StartsWith("//"))
        {
            logoutUrl = context.Request.PathBase + logoutUrl;
        }

        context.Response.Redirect(logoutUrl);
        return Task.CompletedTask;
    }
}
