/*
 * Turns an unhandled exception event into audit arguments with a machine actor lacking id and name
 * and a bare IdentityServer resource, so only Action and Description vary.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class UnhandledExceptionEventAdapter: IAuditEventArguments
    {
        readonly UnhandledExceptionEvent evt;
        public UnhandledExceptionEventAdapter(UnhandledExceptionEvent evt)
        {
            // A null event throws ArgumentNullException at construction.
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        public ResourceActor Actor => new ResourceActor("Machine", null, null);

        public string Action => evt.Name;

        public AuditableResource Resource => new("IdentityServer");

        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
