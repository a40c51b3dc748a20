// Stand-in for IdentityServer's client store and its in-memory form.
using Duende.IdentityServer.Models;

namespace Duende.IdentityServer.Stores;

/// <summary>
/// Finds clients by id.
/// </summary>
public interface IClientStore
{
    Task<Client> FindClientByIdAsync(string clientId);
}

/// <summary>
/// Clients given at start-up.
/// </summary>
public class InMemoryClientStore : IClientStore
{
    private readonly IEnumerable<Client> clients;

    public InMemoryClientStore(IEnumerable<Client> clients)
    {
        this.clients = clients ?? throw new ArgumentNullException(nameof(clients));
    }

    public Task<Client> FindClientByIdAsync(string clientId)
    {
        return Task.FromResult(this.clients.FirstOrDefault(client => client.ClientId == clientId));
    }
}
