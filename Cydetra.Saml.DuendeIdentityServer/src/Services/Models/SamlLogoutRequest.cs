using Duende.IdentityServer.Models;
using Cydetra.Saml.Services;
using System;
using System.Collections.Generic;

namespace Cydetra.Saml.DuendeIdentityServer.Services.Models
{
  /// <summary>
  /// Immutable SAML view of an IdentityServer logout request, copied once at construction.
  /// </summary>
  public class SamlLogoutRequest : ISamlLogoutRequest
  {
    public SamlLogoutRequest(LogoutRequest request)
    {
      if(request == null)
      {
        throw new ArgumentNullException(nameof(request));
      }

      // The client id of the logout request becomes the requesting service provider.
      this.RequestingServiceProviderId = request.ClientId;
      this.ServiceProviderIds = request.ClientIds;
      this.SubjectId = request.SubjectId;
      this.SessionId = request.SessionId;
    }

    // The entity id of the service provider making the sign out request
    public string RequestingServiceProviderId { get; }

    // Service provider ids that they was added to session grant.
    public IEnumerable<string> ServiceProviderIds { get; }

    public string SubjectId { get; }

    public string SessionId { get; }
  }
}
