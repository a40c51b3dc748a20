// Stand-in for IdentityServer's server URL and issuer name services: both read from the current request.
using Duende.IdentityServer.Configuration;
using Microsoft.AspNetCore.Http;

namespace Duende.IdentityServer.Services;

/// <summary>
/// The base path and base URL the host is reached at.
/// </summary>
public interface IServerUrls
{
    string BasePath { get; }

    string BaseUrl { get; }
}

/// <summary>
/// The issuer name of the host.
/// </summary>
public interface IIssuerNameService
{
    Task<string> GetCurrentAsync();
}

/// <summary>
/// Reads the base path and URL from the current request (scheme, host and path base).
/// </summary>
public class DefaultServerUrls : IServerUrls
{
    private readonly IHttpContextAccessor httpContextAccessor;

    public DefaultServerUrls(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    private HttpRequest Request => this.httpContextAccessor.HttpContext?.Request
        ?? throw new InvalidOperationException("The server URLs are only known during a request.");

    public string BasePath => this.Request.PathBase.Value;

    public string BaseUrl => $"{this.Request.Scheme}://{this.Request.Host}{this.Request.PathBase}";
}

/// <summary>
/// The configured issuer URI, else the base URL of the current request.
/// </summary>
public class DefaultIssuerNameService : IIssuerNameService
{
    private readonly IdentityServerOptions options;
    private readonly IServerUrls serverUrls;

    public DefaultIssuerNameService(IdentityServerOptions options, IServerUrls serverUrls)
    {
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.serverUrls = serverUrls ?? throw new ArgumentNullException(nameof(serverUrls));
    }

    public Task<string> GetCurrentAsync()
    {
        return Task.FromResult(string.IsNullOrWhiteSpace(this.options.IssuerUri) ? this.serverUrls.BaseUrl : this.options.IssuerUri);
    }
}
