// Stand-in for IdentityServer's message store (error and logout messages for the host's pages), kept over data
// protection: the id handed out is the protected message itself.
using System.Text.Json;
using Duende.IdentityServer.Models;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.IdentityModel.Tokens;

namespace Duende.IdentityServer.Stores;

/// <summary>
/// Writes a message and gives an id to read it back with.
/// </summary>
public interface IMessageStore<TModel>
{
    Task<string> WriteAsync(Message<TModel> message);

    Task<Message<TModel>> ReadAsync(string id);
}

/// <summary>
/// Protects the message as JSON and hands the protected text out as its id; an id that does not unprotect reads as null.
/// </summary>
public class ProtectedDataMessageStore<TModel> : IMessageStore<TModel>
{
    private readonly IDataProtector protector;

    public ProtectedDataMessageStore(IDataProtectionProvider provider)
    {
        ArgumentNullException.ThrowIfNull(provider);
        this.protector = provider.CreateProtector("IdentityServer.MessageStore." + typeof(TModel).Name);
    }

    public Task<string> WriteAsync(Message<TModel> message)
    {
        ArgumentNullException.ThrowIfNull(message);
        var bytes = this.protector.Protect(JsonSerializer.SerializeToUtf8Bytes(message));
        return Task.FromResult(Base64UrlEncoder.Encode(bytes));
    }

    public Task<Message<TModel>> ReadAsync(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return Task.FromResult<Message<TModel>>(null);
        }

        try
        {
            var bytes = this.protector.Unprotect(Base64UrlEncoder.DecodeBytes(id));
            return Task.FromResult(JsonSerializer.Deserialize<Message<TModel>>(bytes));
        }
        catch (Exception ex) when (ex is FormatException or System.Security.Cryptography.CryptographicException or JsonException)
        {
            return Task.FromResult<Message<TModel>>(null);
        }
    }
}
