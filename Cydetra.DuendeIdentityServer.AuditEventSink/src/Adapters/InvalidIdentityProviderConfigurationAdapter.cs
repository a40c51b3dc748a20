/*
 * Presents an invalid identity provider configuration event as audit arguments, with a machine
 * actor lacking id and name and the event's scheme as the IdentityServer resource identifier.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class InvalidIdentityProviderConfigurationAdapter: IAuditEventArguments
    {
        readonly InvalidIdentityProviderConfiguration evt;
        public InvalidIdentityProviderConfigurationAdapter(InvalidIdentityProviderConfiguration evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        public ResourceActor Actor => new ResourceActor("Machine", null, null);

        public string Action => evt.Name;

        /// <summary>
        /// The scheme, not a client id, identifies the resource here.
        /// </summary>
        public AuditableResource Resource => new("IdentityServer", evt.Scheme);

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
