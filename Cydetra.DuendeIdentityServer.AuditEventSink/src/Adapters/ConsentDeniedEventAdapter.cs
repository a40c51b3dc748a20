/*
 * Records a consent denial as audit arguments whose actor is a user identified by subject id and
 * whose resource is the Client named by the event's client id.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class ConsentDeniedEventAdapter: IAuditEventArguments
    {
        readonly ConsentDeniedEvent evt;
        public ConsentDeniedEventAdapter(ConsentDeniedEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        /// <summary>
        /// SubjectId fills both identity arguments of the actor.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("User", evt.SubjectId, evt.SubjectId);

        public string Action => evt.Name;

        public AuditableResource Resource => new("Client", evt.ClientId);

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
