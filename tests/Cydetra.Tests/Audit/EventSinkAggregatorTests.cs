using CYDETRA.Audit;
using Cydetra.DuendeIdentityServer.AuditEventSink;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Cydetra.Tests.Audit;

public class EventSinkAggregatorTests
{
    /// <summary>
    /// Throws when called, not through a faulted task.
    /// </summary>
    private sealed class ThrowingSink : IEventSink
    {
        public Task PersistAsync(Event evt) => throw new InvalidOperationException("sink down");
    }

    private sealed class ListLogger : ILogger
    {
        public List<(LogLevel Level, string Message)> Entries { get; } = new();

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// The formatted text is kept, so the assertion can compare the message itself.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            => this.Entries.Add((logLevel, formatter(state, exception)));
    }

    [Fact]
    public async Task EventGoesToEverySink_AndAThrowingSinkIsLoggedWhileTheOthersRun()
    {
        var recorder = new InMemoryAuditRecorder();
        var logger = new ListLogger();
        var aggregator = new EventSinkAggregator(logger)
        {
            EventSinks = { new AuditSink(recorder), new ThrowingSink(), new AuditSink(recorder) }
        };
        var evt = new UserLoginSuccessEvent("alice", "sub-1", "Alice Smith");

        await aggregator.PersistAsync(evt);

        Assert.Equal(2, recorder.Records.Count);
        Assert.All(recorder.Records, record => Assert.Equal(evt.Name, record.Action));
        // The failure is logged exactly once, at error level, with the exception's message.
        Assert.Equal((LogLevel.Error, "sink down"), Assert.Single(logger.Entries));
    }
}
