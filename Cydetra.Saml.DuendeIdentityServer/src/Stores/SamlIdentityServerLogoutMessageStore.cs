/*
 * Stores and reads logout messages through IdentityServer. Store runs end-session validation for
 * the signed-in user, puts the SAML client on the validated request, and writes a LogoutMessage.
 * Get reads a message back by id and maps it to a SAML logout message. Store reports validation
 * failures as an error result instead of throwing, and returns success with a null id when there
 * is nothing to store.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Cydetra.Saml.DuendeIdentityServer.Models;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
  public class SamlIdentityServerLogoutMessageStore : ISamlIdentityServerLogoutMessageStore
  {
    private readonly IEndSessionRequestValidator endSessionValidator;
    private readonly IMessageStore<LogoutMessage> logoutMessageStore;
    private readonly IDateTimeService dateTimeService;

    public SamlIdentityServerLogoutMessageStore(
      IEndSessionRequestValidator endSessionValidator,
      IMessageStore<LogoutMessage> logoutMessageStore,
      IDateTimeService dateTimeService)
    {
      this.endSessionValidator = endSessionValidator ?? throw new ArgumentNullException(nameof(endSessionValidator));
      this.logoutMessageStore = logoutMessageStore ?? throw new ArgumentNullException(nameof(logoutMessageStore));
      this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    }

    public async Task<SamlLogoutMessageStoreResult> Store(SamlClient client, ClaimsPrincipal user)
    {
      if (client == null)
      {
        throw new ArgumentNullException(nameof(client));
      }

      if (user == null)
      {
        throw new ArgumentNullException(nameof(user));
      }

      // An empty parameter collection is validated, so no request parameters reach the end-session
      // validator and only the user is taken into account.
      var result = await this.endSessionValidator.ValidateAsync(new NameValueCollection(), user);
      if(result.IsError)
      {
        return SamlLogoutMessageStoreResult.Error(result.Error, result.ErrorDescription);
      }

      if (result.ValidatedRequest != null)
      {
        // The client on the validated request is replaced with the SAML client before the
        // LogoutMessage is built from it, so the message names this client.
        result.ValidatedRequest.Client = client.ToClient<Client>();

        var logoutMessage = new LogoutMessage(result.ValidatedRequest);

        // A message is written only if it names a requesting client or at least one client id. A
        // null ClientIds counts as empty because of GetValueOrDefault.
        if (
          !string.IsNullOrWhiteSpace(logoutMessage.ClientId)
          ||
          (logoutMessage.ClientIds?.Any()).GetValueOrDefault()
        )
        {
          var dataModel = new Message<LogoutMessage>(
            logoutMessage,
            this.dateTimeService.GetCurrentUtcDateTime().DateTime
          );

          return SamlLogoutMessageStoreResult.Success(
            await this.logoutMessageStore.WriteAsync(
              dataModel
            )
          );
        }
      }

      // This point is reached when validation yields no validated request or the message names no
      // clients; success with a null id means nothing was stored.
      return SamlLogoutMessageStoreResult.Success(null);
    }

    public async Task<SamlLogoutMessage> Get(string logoutId)
    {
      if (string.IsNullOrWhiteSpace(logoutId))
      {
        return null;
      }

      // An empty or unknown id gives null. Only the requesting client, the client ids and the
      // subject id are mapped from the stored data.
      var message = await this.logoutMessageStore.ReadAsync(logoutId);
      if (message == null)
      {
        return null;
      }

      return new SamlLogoutMessage()
      {
        RequestingServiceProviderId = message.Data.ClientId,
        ServiceProviderIds = message.Data.ClientIds,
        SubjectId = message.Data.SubjectId,
      };
    }
  }
}
