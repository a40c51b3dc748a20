/*
 * Plugs the SAML single logout endpoint into the Duende IdentityServer host. The shared base
 * endpoint does the request and response validation, logout message storage and iterative logout
 * work using the injected services. This subclass supplies only how an end-session result is
 * built, and every dependency is passed unchanged to the base constructor in the same order.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.DuendeIdentityServer.Endpoints.Results;
using Cydetra.Saml.Endpoints;
using Cydetra.Saml.Generators;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using Cydetra.Saml.Validation;
using System.Security.Claims;

namespace Cydetra.Saml.DuendeIdentityServer.Endpoints
{
  class SamlSingleLogoutEndpoint : SamlBaseSingleLogoutEndpoint
  {
    public SamlSingleLogoutEndpoint(
      ISamlSingleLogoutRequestValidator requestValidator,
      ISamlSingleLogoutIdpResponseValidator responseValidator,
      ISamlSingleLogoutResponseGenerator generator,
      ISamlPersistedGrantService persistedGrantService,
      ISamlUserSessionService userSessionService,
      ISamlSignOutUrlGenerationService signOutService,
      ISamlArtifactResolutionService artifactResolutionService,
      ISamlNameValueCollectionConverter nameValueCollectionConverter,
      ISamlIdentityServerLogoutMessageStore logoutMessageStore,
      ISamlPathConfiguration pathConfiguration,
      ISamlIterativeSloService iterativeSloService,
      SamlIdpOptions options,
      ILogger<SamlSingleLogoutEndpoint> logger
    ) : base(
      requestValidator,
      responseValidator,
      generator,
      persistedGrantService,
      userSessionService,
      signOutService,
      artifactResolutionService,
      nameValueCollectionConverter,
      logoutMessageStore,
      pathConfiguration,
      iterativeSloService,
      options,
      logger
    )
    { }

    /// <summary>
    /// The base endpoint uses this override to produce its end-session result. The returned object
    /// wraps a Duende EndSessionResult built from the given error flag and messages, so a finished
    /// or failed logout is reported through IdentityServer's own end-session handling.
    /// </summary>
    protected override ISamlEndpointResult CreateEndSessionResult(
      bool isError,
      string error,
      string errorDescription
    )
    {
      return new IdentityServerEndSessionResult(isError, error, errorDescription);
    }
  }
}
