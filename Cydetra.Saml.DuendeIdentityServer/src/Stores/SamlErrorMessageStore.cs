/*
 * Saves SAML error details through IdentityServer's error message store. The error's request id,
 * error and description are copied into a Duende ErrorMessage, wrapped in a message stamped with
 * the current UTC time, and written. The returned string is the id the message store hands back
 * for reading the message later.
 */
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Cydetra.Saml.Models;
using Cydetra.Saml.Services;
using Cydetra.Saml.Stores;
using System;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Stores
{
  public class SamlErrorMessageStore : ISamlErrorMessageStore
  {
    private readonly IMessageStore<ErrorMessage> errorMessageStore;
    private readonly IDateTimeService dateTimeService;

    public SamlErrorMessageStore(
      IMessageStore<ErrorMessage> errorMessageStore,
      IDateTimeService dateTimeService)
    {
      this.errorMessageStore = errorMessageStore ?? throw new ArgumentNullException(nameof(errorMessageStore));
      this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    }

    public Task<string> Store(SamlErrorMessage errorMessage)
    {
      if (errorMessage == null)
      {
        throw new ArgumentNullException(nameof(errorMessage));
      }

      var model = new ErrorMessage()
      {
        RequestId = errorMessage.RequestId,
        Error = errorMessage.Error,
        ErrorDescription = errorMessage.ErrorDescription
      };

      // The timestamp comes from the injected date time service instead of the system clock, and
      // its DateTime part is what the message records.
      var data = new Message<ErrorMessage>(model, dateTimeService.GetCurrentUtcDateTime().DateTime);
      return this.errorMessageStore.WriteAsync(data);
    }
  }
}
