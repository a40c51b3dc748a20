using CYDETRA.Audit;
using Cydetra.DuendeIdentityServer.AuditEventSink;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Cydetra.Tests.Audit;

public class AuditSinkTests
{
    /// <summary>
    /// An event type the audit sink has no mapping for.
    /// </summary>
    private sealed class UnauditedEvent : Event
    {
        public UnauditedEvent() : base("Custom", "Something else", EventTypes.Success) { }
    }

    /// <summary>
    /// The recorder is registered once and also exposed as IRecordAuditableActions, so the test
    /// reads the same instance the sink writes to.
    /// </summary>
    private static (IEventService Events, InMemoryAuditRecorder Recorder) Host()
    {
        // The host's part: IdentityServer's event service with the audit sink registered as its event sink.
        var services = new ServiceCollection().AddLogging();
        services.AddIdentityServer();
        services.AddSingleton<InMemoryAuditRecorder>();
        services.AddSingleton<IRecordAuditableActions>(s => s.GetRequiredService<InMemoryAuditRecorder>());
        services.AddSingleton<IEventSink, AuditSink>();
        var provider = services.BuildServiceProvider();
        return (provider.GetRequiredService<IEventService>(), provider.GetRequiredService<InMemoryAuditRecorder>());
    }

    /// <summary>
    /// Columns: the event, whether it succeeded, actor type, id and name, resource type and id. A
    /// failed login has no subject, so the username serves as both actor id and name. A
    /// configuration error is recorded against a machine actor with no id.
    /// </summary>
    public static TheoryData<Event, bool, string, string?, string?, string, string?> Events => new()
    {
        { new UserLoginSuccessEvent("alice", "sub-1", "Alice Smith"), true, "User", "sub-1", "Alice Smith", "IdentityServer", "UI" },
        { new UserLogoutSuccessEvent("sub-1", "Alice Smith"), true, "User", "sub-1", "Alice Smith", "IdentityServer", null },
        { new ConsentGrantedEvent("sub-1", "client-a"), true, "User", "sub-1", "sub-1", "Client", "client-a" },
        { new UserLoginFailureEvent("{alice}", "wrong password"), false, "User", "{alice}", "{alice}", "IdentityServer", "UI" },
        { new InvalidIdentityProviderConfiguration("saml-idp", "no certificate"), false, "Machine", null, null, "IdentityServer", "saml-idp" },
    };

    [Theory]
    [MemberData(nameof(Events))]
    public async Task MappedEvent_IsRecorded_SuccessOrFailureByItsType(Event evt, bool succeeded, string actorType, string? actorId, string? actorName, string resourceType, string? resourceId)
    {
        var (events, recorder) = Host();

        await events.RaiseAsync(evt);

        var record = Assert.Single(recorder.Records);
        Assert.Equal(succeeded, record.Succeeded);
        Assert.Equal((actorType, actorId, actorName), (record.Actor.Type, record.Actor.Id, record.Actor.Name));
        Assert.Equal(evt.Name, record.Action);
        Assert.Equal((resourceType, resourceId), (record.Resource.Type, record.Resource.Id));
        // The description is the event as JSON, its braces kept literal through the format template.
        Assert.Equal(evt.ToString(), record.Description.ToString());
        Assert.StartsWith("{", record.Description.ToString());
    }

    [Fact]
    public async Task UnmappedEvent_RecordsNothing()
    {
        var (events, recorder) = Host();

        await events.RaiseAsync(new UnauditedEvent());

        // An unmapped event is dropped without a record and without an error.
        Assert.Empty(recorder.Records);
    }
}
