using Duende.IdentityServer.Events;
using CYDETRA.Audit;

namespace Cydetra.DuendeIdentityServer.AuditEventSink
{
    /// <summary>
    /// Turns an IdentityServer event into audit arguments, or null when the event is not audited.
    /// </summary>
    public interface IAdapterFactory
    {
        IAuditEventArguments? Create(Event evt);
    }
}
