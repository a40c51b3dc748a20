// Stand-in for IdentityServer's cancellation token provider: the current request's abort token.
using Microsoft.AspNetCore.Http;

namespace Duende.IdentityServer.Services;

/// <summary>
/// Gives the token that cancels the current work.
/// </summary>
public interface ICancellationTokenProvider
{
    CancellationToken CancellationToken { get; }
}

/// <summary>
/// The current request's abort token, or none outside a request.
/// </summary>
public class DefaultHttpContextCancellationTokenProvider : ICancellationTokenProvider
{
    private readonly IHttpContextAccessor httpContextAccessor;

    public DefaultHttpContextCancellationTokenProvider(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    public CancellationToken CancellationToken => this.httpContextAccessor.HttpContext?.RequestAborted ?? CancellationToken.None;
}
