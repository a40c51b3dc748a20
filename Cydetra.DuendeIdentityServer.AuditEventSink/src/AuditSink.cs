/*
 * Turns each IdentityServer event into audit arguments through the factory and records them as
 * success or failure; events the factory cannot map are dropped with a completed task.
 */
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using CYDETRA.Audit;
using System;
using System.Threading.Tasks;

namespace Cydetra.DuendeIdentityServer.AuditEventSink
{
    public class AuditSink : IEventSink
    {
        private readonly IRecordAuditableActions auditRecorder;

        /// <summary>
        /// Settable within the assembly to replace the default factory.
        /// </summary>
        internal IAdapterFactory Factory { get; set; } = new AdapterFactory();


        public AuditSink(IRecordAuditableActions auditRecorder)
        {
            this.auditRecorder = auditRecorder ?? throw new ArgumentNullException();
        }

        public Task PersistAsync(Event evt)
        {
            var args = Factory.Create(evt);
             
            if(args != null)
            {
                // Success and Information go to RecordSuccess; any other type, such as Failure or
                // Error, goes to RecordFailure.
                if (evt.EventType == EventTypes.Success ||  evt.EventType == EventTypes.Information)
                {
                    return auditRecorder.RecordSuccess(args);
                }
                else
                {
                    return auditRecorder.RecordFailure(args);
                }
            }

            return Task.CompletedTask;
        }
    }


}
