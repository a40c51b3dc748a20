/*
 * Wraps a token revocation success event as audit arguments with a machine actor from client id
 * and name and a bare IdentityServer resource.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class TokenRevokedSuccessEventAdapter: IAuditEventArguments
    {
        readonly TokenRevokedSuccessEvent evt;
        public TokenRevokedSuccessEventAdapter(TokenRevokedSuccessEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        public ResourceActor Actor => new ResourceActor("Machine", evt.ClientId, evt.ClientName);

        public string Action => evt.Name;

        /// <summary>
        /// No identifier is passed, so every revocation records the same resource.
        /// </summary>
        public AuditableResource Resource => new("IdentityServer");

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
