// Stand-in for IdentityServer's EF identity provider store.
using Duende.IdentityServer.EntityFramework.Interfaces;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Duende.IdentityServer.EntityFramework.Stores;

/// <summary>
/// Reads identity providers from the configuration context; <see cref="MapIdp"/> turns a row into a model.
/// </summary>
public class IdentityProviderStore : IIdentityProviderStore
{
    private readonly IConfigurationDbContext context;
    private readonly ILogger<IdentityProviderStore> logger;
    private readonly ICancellationTokenProvider cancellationTokenProvider;

    public IdentityProviderStore(IConfigurationDbContext context, ILogger<IdentityProviderStore> logger, ICancellationTokenProvider cancellationTokenProvider)
    {
        this.context = context ?? throw new ArgumentNullException(nameof(context));
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this.cancellationTokenProvider = cancellationTokenProvider ?? throw new ArgumentNullException(nameof(cancellationTokenProvider));
    }

    public async Task<IEnumerable<IdentityProviderName>> GetAllSchemeNamesAsync()
    {
        return await this.context.IdentityProviders
            .AsNoTracking()
            .Select(x => new IdentityProviderName { Scheme = x.Scheme, DisplayName = x.DisplayName, Enabled = x.Enabled })
            .ToListAsync(this.cancellationTokenProvider.CancellationToken);
    }

    public async Task<IdentityProvider> GetBySchemeAsync(string scheme)
    {
        var idp = await this.context.IdentityProviders
            .AsNoTracking()
            .SingleOrDefaultAsync(x => x.Scheme == scheme, this.cancellationTokenProvider.CancellationToken);
        if (idp == null)
        {
            this.logger.LogDebug("No identity provider found for scheme {Scheme}", scheme);
            return null;
        }

        return this.MapIdp(idp);
    }

    /// <summary>
    /// The row as a generic model of its type.
    /// </summary>
    protected virtual IdentityProvider MapIdp(Entities.IdentityProvider idp)
    {
        return idp.ToModel();
    }
}
