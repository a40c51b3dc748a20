/*
 * Lets IdentityServer recognise return URLs that belong to a SAML request. ParseAsync uses the
 * base parser to turn the URL into a validated SAML request. When that succeeds, it reports the
 * request as a Duende AuthorizationRequest, with the client and the response destination as
 * redirect URI. A null result tells IdentityServer there is no SAML request to describe for that
 * URL.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Services;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlIdentityServerReturnUrlParser : SamlReturnUrlParser, IReturnUrlParser
  {
    private readonly ILogger<ISamlReturnUrlParser> logger;

    public SamlIdentityServerReturnUrlParser(
      ISamlPersistedGrantService persistedGrantService,
      ISamlNameValueCollectionConverter nameValueCollectionConverter,
      SamlIdpOptions options,
      ILogger<ISamlReturnUrlParser> logger
    ) : base(
      persistedGrantService,
      nameValueCollectionConverter,
      options,
      logger
    )
    {
      // The logger is kept here as well as passed to the base class, so ParseAsync can write its
      // own trace messages.
      this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<AuthorizationRequest> ParseAsync(string returnUrl)
    {
      var samlRequest = await this.ParseIntoValidatedRequest(returnUrl);
      if (samlRequest != null)
      {
        this.logger.LogTrace("AuthorizationRequest being returned");
        // Only Client and RedirectUri are filled; the other request fields keep their defaults.
        return new AuthorizationRequest()
        {
          Client = samlRequest.Client.ToClient<Client>(),
          RedirectUri = samlRequest.ResponseDestination.Location,
        };
      }

      this.logger.LogTrace("No AuthorizationRequest being returned");
      return null;
    }
  }
}
