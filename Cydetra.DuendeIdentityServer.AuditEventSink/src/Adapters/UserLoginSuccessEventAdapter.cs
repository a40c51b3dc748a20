using Duende.IdentityServer.Events;
using CYDETRA.Audit;
using System;

namespace Cydetra.DuendeIdentityServer.AuditEventSink.Adapters
{
    /// <summary>
    /// Records a successful user login, with the endpoint as the resource.
    /// </summary>
    public class UserLoginSuccessEventAdapter : IAuditEventArguments
    {
        readonly UserLoginSuccessEvent evt;
        public UserLoginSuccessEventAdapter(UserLoginSuccessEvent evt)
        {
            // A null event throws here rather than on the first property read.
            this.evt = evt ?? throw new ArgumentNullException("evt");
        }
        /// <summary>
        /// Actor, Resource and Description are built again on every read.
        /// </summary>
        public ResourceActor Actor => new ResourceActor("User", evt.SubjectId, evt.DisplayName);

        public string Action => evt.Name;

        /// <summary>
        /// The endpoint is the resource, which tells apart the paths a login came through.
        /// </summary>
        public AuditableResource Resource => new("IdentityServer", evt.Endpoint);

        /// <summary>
        /// The event's text goes through SafeForFormatted before it becomes a FormattedString.
        /// </summary>
        public FormattedString Description => evt.ToString().SafeForFormatted();
    }
}
