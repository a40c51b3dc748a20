/*
 * Presents an API authentication failure event as audit arguments, recording a machine actor with
 * no id or name and the API name as the IdentityServer resource.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;



namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{

    public class ApiAuthenticationFailureEventAdapter: IAuditEventArguments
    {
        readonly ApiAuthenticationFailureEvent evt;
        public ApiAuthenticationFailureEventAdapter(ApiAuthenticationFailureEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        public ResourceActor Actor => new ResourceActor("Machine", null, null);

        public string Action => evt.Name;

        public AuditableResource Resource => new("IdentityServer", evt.ApiName);

        /// <summary>
        /// Braces are doubled so that any in the event text are not read as format placeholders.
        /// </summary>
        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
