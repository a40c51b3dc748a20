/*
 * Turns a backchannel authentication failure event into audit arguments: the client id and client
 * name describe a machine actor, and the event's endpoint names the IdentityServer resource.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class BackchannelAuthenticationFailureEventAdapter: IAuditEventArguments
    {
        readonly BackchannelAuthenticationFailureEvent evt;
        public BackchannelAuthenticationFailureEventAdapter(BackchannelAuthenticationFailureEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        /// <summary>
        /// Each read of Actor builds a fresh object from the event's current values.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("Machine", evt.ClientId, evt.ClientName);

        public string Action => evt.Name;

        public AuditableResource Resource => new("IdentityServer", evt.Endpoint);

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
