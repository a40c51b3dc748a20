using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Endpoints;
using Cydetra.Saml.Endpoints.Results;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Stores;

namespace Cydetra.Saml.Services;

/// <summary>
/// Iterative single logout over the service provider store; hosts narrow the session's clients to
/// SAML service providers by overriding RemoveNonSamlServiceProviders.
/// </summary>
public abstract class SamlBaseIterativeSloService : ISamlIterativeSloService
{
    private readonly ISamlPathConfiguration pathConfiguration;
    private readonly ISamlEndpointService endpointService;
    private readonly ISamlSloRequestGenerator requestGenerator;
    private readonly ISamlPersistedGrantService persistedGrantService;
    private readonly ISamlIdentityServerLogoutMessageStore logoutMessageStore;
    private readonly IServiceProviderStore serviceProviderStore;
    private readonly ILogger<ISamlIterativeSloService> logger;

    protected SamlBaseIterativeSloService(
        ISamlPathConfiguration pathConfiguration,
        ISamlEndpointService endpointService,
        ISamlSloRequestGenerator requestGenerator,
        ISamlPersistedGrantService persistedGrantService,
        ISamlIdentityServerLogoutMessageStore logoutMessageStore,
        IServiceProviderStore serviceProviderStore,
        ILogger<ISamlIterativeSloService> logger)
    {
        this.pathConfiguration = pathConfiguration ?? throw new ArgumentNullException(nameof(pathConfiguration));
        this.endpointService = endpointService ?? throw new ArgumentNullException(nameof(endpointService));
        this.requestGenerator = requestGenerator ?? throw new ArgumentNullException(nameof(requestGenerator));
        this.persistedGrantService = persistedGrantService ?? throw new ArgumentNullException(nameof(persistedGrantService));
        this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
        this.serviceProviderStore = serviceProviderStore ?? throw new ArgumentNullException(nameof(serviceProviderStore));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// An unknown logoutId gives a null message, which leaves no subject and no service providers
    /// to log out.
    /// </summary>
    public async Task<SamlIterativeSloData> CreateSloData(string logoutId, string requestingServiceProviderId)
    {
        var message = await this.logoutMessageStore.Get(logoutId);
        // The requester is left out because it started the logout. Duplicates are removed so each
        // service provider gets one request.
        var data = new SamlIterativeSloData
        {
            RequestingServiceProviderId = requestingServiceProviderId,
            SubjectId = message?.SubjectId,
            ServiceProviderIds = (message?.ServiceProviderIds ?? Enumerable.Empty<string>())
                .Where(x => x != requestingServiceProviderId)
                .Distinct()
                .ToList()
        };

        // Hosts override this step to narrow the list; the base version keeps only ids the store
        // knows.
        await this.RemoveNonSamlServiceProviders(data);
        return data;
    }

    /// <summary>
    /// Keeps the ids the service provider store knows.
    /// </summary>
    public virtual async Task RemoveNonSamlServiceProviders(SamlIterativeSloData request)
    {
        if (request == null) throw new ArgumentNullException(nameof(request));

        // A set makes each lookup constant time, and the order of the ids is preserved.
        var known = (await this.serviceProviderStore.GetAllEntityIds()).ToHashSet();
        request.ServiceProviderIds = request.ServiceProviderIds.Where(known.Contains).ToList();
    }

    public async Task<ISamlEndpointResult> ProcessNext(SamlIterativeSloData data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));

        // Works on a copy. The first id is taken off and the rest written back before the state is
        // stored, so a resumed logout continues with the next id rather than the same one.
        var remaining = data.ServiceProviderIds.ToList();
        while (remaining.Count > 0)
        {
            var serviceProviderId = remaining[0];
            remaining.RemoveAt(0);
            data.ServiceProviderIds = remaining;

            // Service providers that are unknown or have no logout endpoint are skipped without a
            // request.
            var serviceProvider = await this.serviceProviderStore.FindServiceProviderByEntityId(serviceProviderId);
            var endpoint = this.endpointService.GetSloEndpoint(serviceProvider?.SingleLogoutServices);
            if (endpoint == null)
            {
                this.logger.LogDebug("Service provider {EntityId} has no logout endpoint and is skipped", serviceProviderId);
                continue;
            }

            this.logger.LogDebug("Sending a LogoutRequest to service provider {EntityId}", serviceProviderId);
            var message = await this.requestGenerator.CreateLogoutRequest(this.pathConfiguration.IssuerUri, endpoint, data.SubjectId);
            // The state is keyed by the id of the LogoutRequest just created.
            await this.persistedGrantService.StoreSloState(message.Message.Id.Value, data);
            return new SamlGeneratedMessageResult(message, endpoint.Location);
        }

        // Null means no service provider is left to contact.
        return null;
    }
}
