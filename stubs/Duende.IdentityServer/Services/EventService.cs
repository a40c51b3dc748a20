// Stand-in for IdentityServer's event service and event sink: raised events go to every registered sink.
using Duende.IdentityServer.Events;

namespace Duende.IdentityServer.Services;

/// <summary>
/// Raises events.
/// </summary>
public interface IEventService
{
    Task RaiseAsync(Event evt);
}

/// <summary>
/// Receives raised events.
/// </summary>
public interface IEventSink
{
    Task PersistAsync(Event evt);
}

/// <summary>
/// Stamps the event with the time and hands it to each registered <see cref="IEventSink"/> in turn.
/// </summary>
public class DefaultEventService : IEventService
{
    private readonly IEnumerable<IEventSink> sinks;

    public DefaultEventService(IEnumerable<IEventSink> sinks)
    {
        this.sinks = sinks ?? throw new ArgumentNullException(nameof(sinks));
    }

    public async Task RaiseAsync(Event evt)
    {
        ArgumentNullException.ThrowIfNull(evt);
        evt.TimeStamp = DateTime.UtcNow;
        foreach (var sink in this.sinks)
        {
            await sink.PersistAsync(evt);
        }
    }
}
