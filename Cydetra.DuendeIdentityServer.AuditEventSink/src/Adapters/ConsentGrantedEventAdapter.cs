/*
 * Records a consent grant as audit arguments: a user actor keyed by subject id and a Client
 * resource keyed by the event's client id.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class ConsentGrantedEventAdapter : IAuditEventArguments
    {
        readonly ConsentGrantedEvent evt;
        public ConsentGrantedEventAdapter(ConsentGrantedEvent evt)
        {
            this.evt = evt;
        }
        public ResourceActor Actor => new ResourceActor("User", evt.SubjectId, evt.SubjectId);

        public string Action => evt.Name;

        public AuditableResource Resource => new("Client", evt.ClientId);

        /// <summary>
        /// Description doubles every brace in the event's text.
        /// </summary>
        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
