using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    /// <summary>
    /// Records a user's logout against the identity server as a whole.
    /// </summary>
    public class UserLogoutSuccessEventAdapter : IAuditEventArguments
    {
        readonly UserLogoutSuccessEvent evt;
        public UserLogoutSuccessEventAdapter(UserLogoutSuccessEvent evt)
        {
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        public ResourceActor Actor => new ResourceActor("User", evt.SubjectId, evt.DisplayName);

        public string Action => evt.Name;

        /// <summary>
        /// No endpoint: the resource is the identity server as a whole, unlike the login adapter.
        /// </summary>
        public AuditableResource Resource => new("IdentityServer");

        /// <summary>
        /// The event's text goes through SafeForFormatted before it becomes a FormattedString.
        /// </summary>
        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
