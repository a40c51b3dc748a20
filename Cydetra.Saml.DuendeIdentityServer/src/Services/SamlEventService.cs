/*
 * Forwards SAML events to IdentityServer's event service. Each event is mapped to a matching
 * Duende event type and raised, while null events and unmapped types are dropped without error.
 * Three SAML event types have a mapping: token issued success, token issued failure and unhandled
 * exception.
 */
using Duende.IdentityServer.Services;
using Cydetra.Saml.Events;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Cydetra.Saml.DuendeIdentityServer.Services
{
  public class SamlEventService : ISamlEventService
  {
    private readonly IEventService eventService;

    public SamlEventService(IEventService eventService)
    {
      this.eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
    }

    public async Task RaiseAsync(SamlEvent evt)
    {
      var model = this.ConvertToIdentityServerEvent(evt);
      // A null model means either a null input or an event type with no mapping; in both cases the
      // method returns without raising anything.
      if(model == null)
      {
        return;
      }

      await this.eventService.RaiseAsync(model);
    }

    private Duende.IdentityServer.Events.Event ConvertToIdentityServerEvent(SamlEvent samlEvent)
    {
      if (samlEvent == null)
      {
        return null;
      }

      // The type patterns are checked in order and the first match wins.
      switch (samlEvent)
      {
        case SamlTokenIssuedSuccessEvent tokenSuccessEvent:
          return new DuendeIdentityServer.Events.SamlIdsTokenIssuedSuccessEvent(tokenSuccessEvent);

        case SamlTokenIssuedFailureEvent tokenFailureEvent:
          return new DuendeIdentityServer.Events.SamlIdsTokenIssuedFailureEvent(tokenFailureEvent);

        case SamlUnhandledExceptionEvent exceptionEvent:
          return new DuendeIdentityServer.Events.SamlIdsUnhandledExceptionEvent(exceptionEvent);

        default:
          return null;
      }
    }
  }
}
