// Stand-in for IdentityServer's return-URL parsing: the parser interface and the composite the host's login page asks.
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Services;

/// <summary>
/// Recognises a return URL and tells the request it stands for.
/// </summary>
public interface IReturnUrlParser
{
    Task<AuthorizationRequest> ParseAsync(string returnUrl);

    bool IsValidReturnUrl(string returnUrl);
}

/// <summary>
/// Asks every registered <see cref="IReturnUrlParser"/>: the first that accepts the URL parses it.
/// </summary>
public class ReturnUrlParser
{
    private readonly IEnumerable<IReturnUrlParser> parsers;

    public ReturnUrlParser(IEnumerable<IReturnUrlParser> parsers)
    {
        this.parsers = parsers ?? throw new ArgumentNullException(nameof(parsers));
    }

    public async Task<AuthorizationRequest> ParseAsync(string returnUrl)
    {
        foreach (var parser in this.parsers)
        {
            if (parser.IsValidReturnUrl(returnUrl))
            {
                return await parser.ParseAsync(returnUrl);
            }
        }

        return null;
    }

    public bool IsValidReturnUrl(string returnUrl) => this.parsers.Any(parser => parser.IsValidReturnUrl(returnUrl));
}
