/*
 * Feeds the base SAML key service with key material from IdentityServer: signing credentials are
 * requested for RS256, and validation keys are turned into SAML security keys.
 */
using Duende.IdentityServer.Services;
using Microsoft.IdentityModel.Tokens;
using Cydetra.Saml.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlKeyService : SamlBaseKeyService
  {
    private readonly IKeyMaterialService keyMaterialService;

    public SamlKeyService(
      IKeyMaterialService keyMaterialService)
    {
      this.keyMaterialService = keyMaterialService ?? throw new ArgumentNullException(nameof(keyMaterialService));
    }

    protected override Task<SigningCredentials> GetSigningCredentialsFromKeyStore()
    {
      // Passing RS256 asks the key material service for signing credentials that use that
      // algorithm.
      return this.keyMaterialService.GetSigningCredentialsAsync(new[] { "RS256" });
    }

    public async override Task<IEnumerable<SamlSecurityKey>> GetValidationKeys()
    {
      var keyInfo = await this.keyMaterialService.GetValidationKeysAsync();

      // Each key and its algorithm go through the base CreateSamlSecurityKey, and keys for which
      // it returns null are left out. A null key list gives an empty list instead of null. The
      // Where is lazy, so keys are converted only when the result is enumerated.
      return keyInfo
        ?.Select(x => this.CreateSamlSecurityKey(x?.Key, x?.SigningAlgorithm))
        ?.Where(y => y != null) ?? new List<SamlSecurityKey>();
    }
  }
}
