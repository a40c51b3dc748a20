/*
 * Collects the claims for a SAML assertion from IdentityServer. The client's allowed scopes select
 * the enabled identity resources, their user claim types become the requested claim types, and the
 * profile service fills in the issued claims for the subject. The base claims service calls
 * GetIssuedClaims and works with the list it returns.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlClaimsService : SamlBaseClaimsService
  {
    private readonly IProfileService profileService;
    private readonly IResourceStore resourceStore;

    public SamlClaimsService(
      IProfileService profileService,
      IResourceStore resourceStore,
      ILogger<ISamlClaimsService> logger
    ) : base(logger)
    {
      this.profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
      this.resourceStore = resourceStore ?? throw new ArgumentNullException(nameof(resourceStore));
    }

    protected async override Task<IList<Claim>> GetIssuedClaims(ClaimsPrincipal subject, SamlClient client)
    {
      // Claim types from all matched resources are flattened into one list, so a type named by two
      // resources appears twice. If the store returns null, the null-conditional operators leave
      // requestedClaimTypes null.
      var requestedClaimTypes = (await this.resourceStore.FindEnabledIdentityResourcesByScopeAsync(client.AllowedScopes))
        ?.SelectMany(resource => resource.UserClaims)
        ?.ToList();

      // The profile service adds claims to IssuedClaims on this context in place, so that list is
      // read only after GetProfileDataAsync has completed.
      var context = new ProfileDataRequestContext()
      {
        Subject = subject,
        RequestedClaimTypes = requestedClaimTypes,
        Client = client.ToClient<Client>(),
        Caller = "SAML2P"
      };

      await this.profileService.GetProfileDataAsync(context);

      return context.IssuedClaims;
    }
  }
}
