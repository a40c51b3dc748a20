/*
 * Converts a SAML token-issued failure event into Duende's TokenIssuedFailureEvent by copying its
 * name, client, endpoint, subject and error fields, so that it can be raised through
 * IdentityServer's event service.
 */
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
  internal class SamlIdsTokenIssuedFailureEvent : TokenIssuedFailureEvent
  {
    public SamlIdsTokenIssuedFailureEvent(SamlTokenIssuedFailureEvent ev)
    {
      this.Name = ev.Name;
      this.ClientId = ev.ClientId;
      this.ClientName = ev.ClientName;
      this.Endpoint = ev.Endpoint;
      this.SubjectId = ev.SubjectId;
      this.Error = ev.Error;
      this.ErrorDescription = ev.ErrorDescription;
    }
  }
}
