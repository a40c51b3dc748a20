using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Models;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;

namespace Cydetra.Saml.Services;

/// <summary>
/// Keeps state as JSON grants in the grant store, each living for the user-interaction request lifetime.
/// </summary>
public class SamlPersistedGrantService : ISamlPersistedGrantService
{
    private const string SignOnRequestType = "saml_sso_request";
    private const string SloStateType = "saml_slo_state";

    private readonly ISamlPersistedGrantStore grantStore;
    private readonly IDateTimeService dateTimeService;
    private readonly SamlIdpOptions options;

    public SamlPersistedGrantService(ISamlPersistedGrantStore grantStore, IDateTimeService dateTimeService, SamlIdpOptions options)
    {
        this.grantStore = grantStore ?? throw new ArgumentNullException(nameof(grantStore));
        this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        this.options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public async Task<string> StoreSignOnRequest(ValidatedSamlMessage request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));
        // The client is mandatory because its fields are copied into the stored data.
        if (request.Client == null) throw new ArgumentException("The request has no client", nameof(request));

        // Without a resolved service provider, the entity id falls back to the client id.
        var data = new SamlSignOnRequestData
        {
            ServiceProviderId = request.ServiceProvider?.EntityId ?? request.Client.ClientId,
            BindingType = request.BindingType,
            RelayState = request.RelayState,
            RequestXml = request.DecodedRawSamlMessage,
            ResponseDestination = request.ResponseDestination,
            ClientId = request.Client.ClientId,
            ClientName = request.Client.ClientName,
            ProtocolType = request.Client.ProtocolType,
            RawClient = request.Client.RawClient,
            AllowedScopes = request.Client.AllowedScopes
        };

        // 32 random bytes give a 43-character URL-safe key without padding.
        var key = WebEncoders.Base64UrlEncode(SamlCryptoRandom.CreateRandomBytes(32));
        await this.Store(key, SignOnRequestType, data.ServiceProviderId, data);
        return key;
    }

    public async Task<ValidatedSamlMessage> GetSignOnRequest(string key)
    {
        // Reading leaves the grant in place, so the same key works until it expires or is removed.
        var data = await this.Read<SamlSignOnRequestData>(key, SignOnRequestType);
        if (data == null)
        {
            return null;
        }

        // Only the client is rebuilt from the stored data; the ServiceProvider is not restored.
        return new ValidatedSamlMessage
        {
            BindingType = data.BindingType,
            RelayState = data.RelayState,
            DecodedRawSamlMessage = data.RequestXml,
            Message = new SamlRequest(data.RequestXml),
            ResponseDestination = data.ResponseDestination,
            Client = new SamlStoredClient(data)
        };
    }

    public Task StoreSloState(string key, SamlIterativeSloData data)
    {
        if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
        if (data == null) throw new ArgumentNullException(nameof(data));

        return this.Store(key, SloStateType, data.RequestingServiceProviderId, data);
    }

    public async Task<SamlIterativeSloData> TakeSloState(string key)
    {
        // The grant is removed after a successful read, so SLO state can be taken only once.
        var data = await this.Read<SamlIterativeSloData>(key, SloStateType);
        if (data != null)
        {
            await this.grantStore.Remove(key);
        }

        return data;
    }

    public Task Remove(string key)
    {
        return this.grantStore.Remove(key);
    }

    private Task Store<T>(string key, string type, string entityId, T data)
    {
        // Expiration is creation time plus the request lifetime. For example, a grant created at
        // 10:00 with a 5-minute lifetime expires at 10:05.
        var now = this.dateTimeService.GetCurrentUtcDateTime().UtcDateTime;
        return this.grantStore.Store(new SamlPersistedGrant
        {
            Key = key,
            Type = type,
            EntityId = entityId,
            CreationTime = now,
            Expiration = now.Add(this.options.UserInteraction.RequestLifetime),
            Data = JsonConvert.SerializeObject(data)
        });
    }

    private async Task<T> Read<T>(string key, string type) where T : class
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        var grant = await this.grantStore.Get(key);
        // The type check keeps a key stored as one kind of state from being read as another.
        if (grant == null || grant.Type != type)
        {
            return null;
        }

        // A grant without an expiration never expires, and a read exactly at the expiration is
        // still accepted. Expired grants are removed when read.
        if (grant.Expiration.HasValue && grant.Expiration.Value < this.dateTimeService.GetCurrentUtcDateTime().UtcDateTime)
        {
            await this.grantStore.Remove(key);
            return null;
        }

        return JsonConvert.DeserializeObject<T>(grant.Data);
    }
}
