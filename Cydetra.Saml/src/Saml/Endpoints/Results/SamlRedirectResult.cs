using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Endpoints.Results;

/// <summary>
/// Redirects the browser, for example to the host's login or error page.
/// </summary>
public class SamlRedirectResult : ISamlEndpointResult
{
    public SamlRedirectResult(string url)
    {
        if (string.IsNullOrWhiteSpace(url)) throw new ArgumentNullException(nameof(url));
        this.Url = url;
    }

    public string Url { get; }

    public Task Execute(HttpContext context)
    {
        context.Response.Redirect(this.Url);
        return Task.CompletedTask;
    }
}
