// Stand-in for IdentityServer's user session: the user of the host's cookie and the clients they signed in to,
// kept in the cookie's authentication properties.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Duende.IdentityServer.Services;

/// <summary>
/// The signed-in user's session.
/// </summary>
public interface IUserSession
{
    Task<ClaimsPrincipal> GetUserAsync();

    Task AddClientIdAsync(string clientId);

    Task<IEnumerable<string>> GetClientListAsync();
}

/// <summary>
/// Reads the user from the host's default authentication scheme (its cookie) and keeps the client list in the
/// ticket's properties, writing the cookie anew when a client is added.
/// </summary>
public class DefaultUserSession : IUserSession
{
    private const string ClientListKey = "client_list";
    private readonly IHttpContextAccessor httpContextAccessor;

    public DefaultUserSession(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    private HttpContext HttpContext => this.httpContextAccessor.HttpContext
        ?? throw new InvalidOperationException("The user session is only known during a request.");

    public async Task<ClaimsPrincipal> GetUserAsync()
    {
        var result = await this.HttpContext.AuthenticateAsync();
        return result.Succeeded ? result.Principal : null;
    }

    public async Task AddClientIdAsync(string clientId)
    {
        ArgumentNullException.ThrowIfNull(clientId);
        var result = await this.HttpContext.AuthenticateAsync();
        if (!result.Succeeded)
        {
            return;
        }

        var clients = ReadClientList(result.Properties);
        if (clients.Contains(clientId))
        {
            return;
        }

        clients.Add(clientId);
        result.Properties.Items[ClientListKey] = string.Join(" ", clients);
        await this.HttpContext.SignInAsync(result.Ticket.AuthenticationScheme, result.Principal, result.Properties);
    }

    public async Task<IEnumerable<string>> GetClientListAsync()
    {
        var result = await this.HttpContext.AuthenticateAsync();
        return result.Succeeded ? ReadClientList(result.Properties) : Enumerable.Empty<string>();
    }

    private static List<string> ReadClientList(AuthenticationProperties properties)
    {
        return properties.Items.TryGetValue(ClientListKey, out var value) && value != null
            ? value.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList()
            : new List<string>();
    }
}
