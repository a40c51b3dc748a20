/*
 * Presents a failed user login event as audit arguments, using the event's username for the actor
 * and the endpoint as the IdentityServer resource.
 */
using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    public class UserLoginFailureEventAdapter : IAuditEventArguments
    {
        private readonly UserLoginFailureEvent evt;

        public UserLoginFailureEventAdapter(UserLoginFailureEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }

        /// <summary>
        /// The actor kind is User and the username appears in both identity arguments.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("User", evt.Username, evt.Username);

        public string Action => evt.Name;

        public AuditableResource Resource => new AuditableResource("IdentityServer", evt.Endpoint);

        public FormattedString Description => evt.ToString().SafeForFormatted();

    }


}
