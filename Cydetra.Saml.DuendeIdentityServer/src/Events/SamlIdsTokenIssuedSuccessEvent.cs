/*
 * Converts a SAML token-issued success event into Duende's TokenIssuedSuccessEvent, copying the
 * name, client, endpoint and subject; this event has no error fields to carry over.
 */
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
  internal class SamlIdsTokenIssuedSuccessEvent : TokenIssuedSuccessEvent
  {
    public SamlIdsTokenIssuedSuccessEvent(SamlTokenIssuedSuccessEvent ev)
    {
      this.Name = ev.Name;
      this.ClientId = ev.ClientId;
      this.ClientName = ev.ClientName;
      this.Endpoint = ev.Endpoint;
      this.SubjectId = ev.SubjectId;
    }
  }
}
