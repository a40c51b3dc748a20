/*
 * Wraps a SAML unhandled exception event as Duende's UnhandledExceptionEvent, passing the
 * exception to the base constructor and keeping the SAML event's name.
 */
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
  internal class SamlIdsUnhandledExceptionEvent : UnhandledExceptionEvent
  {
    public SamlIdsUnhandledExceptionEvent(SamlUnhandledExceptionEvent ev) : base(ev.Exception)
    {
      this.Name = ev.Name;
    }
  }
}
