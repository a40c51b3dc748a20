/*
 * Fans one event out to every registered sink at once and waits for all of them, logging any
 * sink's exception instead of letting it reach the caller.
 */
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydetra.DuendeIdentityServer.AuditEventSink
{
    public class EventSinkAggregator : IEventSink
    {
        public List<IEventSink> EventSinks { get; set; } = new List<IEventSink>();
        private readonly ILogger logger;

        public EventSinkAggregator(ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException("logger");
        }

        public Task PersistAsync(Event evt)
        {
            var tasks = new List<Task>();

            foreach (var eventSink in EventSinks)
            {
                // The call runs inside the lambda, so an exception thrown before a sink returns
                // its task is caught too.
                tasks.Add(ProtectedExecution(() => eventSink.PersistAsync(evt)));
            }
            // With no sinks this completes at once; since each wrapper catches sink errors, a
            // failing sink does not fault the combined task.
            return Task.WhenAll(tasks);
        }

        private async Task ProtectedExecution(Func<Task> persistAsync)
        {
            try
            {
                await persistAsync();
            }
            catch (Exception e)
            {
                logger.LogError(e.Message);
            }
        }
    }
}
