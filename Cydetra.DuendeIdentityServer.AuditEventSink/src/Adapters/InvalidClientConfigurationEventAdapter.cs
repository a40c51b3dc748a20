/*
 * Presents an invalid client configuration event as audit arguments, with a machine actor lacking
 * id and name and the event's client id as the IdentityServer resource identifier.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class InvalidClientConfigurationEventAdapter: IAuditEventArguments
    {
        readonly InvalidClientConfigurationEvent evt;
        public InvalidClientConfigurationEventAdapter(InvalidClientConfigurationEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        /// <summary>
        /// Both identity arguments are null, so the actor carries only the Machine kind.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("Machine", null, null);

        public string Action => evt.Name;

        public AuditableResource Resource => new("IdentityServer", evt.ClientId);

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
