/*
 * Decides, for the SAML single sign-on flow, whether a signed-in user may still be served. The
 * base generator drives the interaction and calls IsActiveUser, which asks IdentityServer's
 * profile service. The SAML client is converted to a Duende Client, so the profile service sees
 * the same client model it gets from other protocols.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Models;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Generators
{
  public class SamlSingleSignOnInteractionGenerator : SamlBaseSingleSignOnInteractionGenerator
  {
    private readonly IProfileService profileService;

    public SamlSingleSignOnInteractionGenerator(
      IHttpContextAccessor accessor,
      SamlIdpOptions samlOptions,
      IProfileService profileService,
      ILogger<ISamlSingleSignOnInteractionGenerator> logger
    ) : base(
      accessor,
      samlOptions,
      logger
    )
    {
      this.profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
    }

    /// <summary>
    /// IsActiveAsync sets the IsActive flag on the context in place, and the flag is read only
    /// after the await completes. If the profile service leaves the flag alone, its initial value
    /// is returned. The caller string tells the profile service which endpoint is asking.
    /// </summary>
    protected async override Task<bool> IsActiveUser(ClaimsPrincipal subject, SamlClient client)
    {
      var clientModel = client.ToClient<Client>();

      // 1st - check if we are allowed to serve token for this user
      var isActiveCtx = new IsActiveContext(
        subject,
        clientModel,
        "SAML SSO Endpoint"
      );

      await this.profileService.IsActiveAsync(isActiveCtx);
      return isActiveCtx.IsActive;
    }
  }
}
