/*
 * Configures SAML2P authentication options for a dynamic identity provider. The Duende base class
 * calls Configure with a context that holds the stored provider record and the options object for
 * its scheme, and this class copies the stored SAML settings onto those options. The null checks
 * on the context and its two members run first, so a missing piece throws instead of leaving the
 * options half-configured.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Duende.IdentityServer.Hosting.DynamicProviders;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers.Entities;
using System;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders
{
  public class SamlConfigureOptions : ConfigureAuthenticationOptions<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>
  {
    public SamlConfigureOptions(
      IHttpContextAccessor httpContextAccessor,
      ILogger<ConfigureAuthenticationOptions<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider>> logger
    ) : base(httpContextAccessor, logger)
    { }

    protected override void Configure(
      ConfigureAuthenticationContext<Saml2pAuthenticationOptions, SamlDynamicIdentityProvider> context
    )
    {
      if(context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      if(context.IdentityProvider == null)
      {
        throw new ArgumentNullException(nameof(context.IdentityProvider));
      }

      if(context.AuthenticationOptions == null)
      {
        throw new ArgumentNullException(nameof(context.AuthenticationOptions));
      }

      // When the provider has no stored SAML options, nothing is copied and the authentication
      // options stay as they were.
      if(context.IdentityProvider.SamlAuthenticationOptions != null)
      {
        // The stored options are wrapped in the lite model, and its ToOptions writes their values
        // into the live options object passed in.
        var optionsModel = new Saml2pAuthenticationOptionsLite(context.IdentityProvider.SamlAuthenticationOptions);
        optionsModel.ToOptions(context.AuthenticationOptions);
      }
    }
  }
}
