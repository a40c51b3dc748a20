/*
 * Maps a client authentication failure event to audit arguments: a machine actor identified by the
 * client id and a bare IdentityServer resource with no second value.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class ClientAuthenticationFailureEventAdapter: IAuditEventArguments
    {
        readonly ClientAuthenticationFailureEvent evt;
        public ClientAuthenticationFailureEventAdapter(ClientAuthenticationFailureEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        /// <summary>
        /// ClientId fills both the second and third arguments; no client name is read.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("Machine", evt.ClientId, evt.ClientId);

        public string Action => evt.Name;

        public AuditableResource Resource => new("IdentityServer");

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
