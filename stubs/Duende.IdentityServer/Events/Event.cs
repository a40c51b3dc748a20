// Stand-in for IdentityServer's event base class and event types: what the event sinks receive.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Duende.IdentityServer.Events;

/// <summary>
/// Whether an event tells of a success, a failure, an error or is for information.
/// </summary>
public enum EventTypes
{
    Success = 1,
    Failure = 2,
    Information = 3,
    Error = 4
}

/// <summary>
/// An event raised through the event service to the event sinks.
/// </summary>
public abstract class Event
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };

    protected Event(string category, string name, EventTypes type, string message = null)
    {
        this.Category = category ?? throw new ArgumentNullException(nameof(category));
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.EventType = type;
        this.Message = message;
    }

    public string Category { get; set; }

    public string Name { get; set; }

    public EventTypes EventType { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Set by the event service when the event is raised.
    /// </summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// The event and all its fields as JSON.
    /// </summary>
    public override string ToString() => JsonSerializer.Serialize(this, this.GetType(), JsonOptions);
}
