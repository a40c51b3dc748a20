using System.Security.Claims;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// Takes the claims the host issues for a client and renames them by the service provider's claims
/// mapping (original claim type to attribute name); unmapped claims keep their type.
/// </summary>
public abstract class SamlBaseClaimsService : ISamlClaimsService
{
    private readonly ILogger<ISamlClaimsService> logger;

    protected SamlBaseClaimsService(ILogger<ISamlClaimsService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<IList<Claim>> GetClaims(ClaimsPrincipal subject, SamlClient client, ServiceProvider serviceProvider)
    {
        if (subject == null) throw new ArgumentNullException(nameof(subject));
        if (client == null) throw new ArgumentNullException(nameof(client));

        var issuedClaims = await this.GetIssuedClaims(subject, client) ?? new List<Claim>();
        var mapping = serviceProvider?.ClaimsMapping;
        if (mapping == null || mapping.Count == 0)
        {
            return issuedClaims;
        }

        this.logger.LogDebug("Mapping claim types for service provider {EntityId}", serviceProvider.EntityId);
        return issuedClaims
            .Select(claim => mapping.TryGetValue(claim.Type, out var newType) ? new Claim(newType, claim.Value, claim.ValueType, claim.Issuer) : claim)
            .ToList();
    }

    /// <summary>
    /// The claims the host issues about the user to this client.
    /// </summary>
    protected abstract Task<IList<Claim>> GetIssuedClaims(ClaimsPrincipal subject, SamlClient client);
}
