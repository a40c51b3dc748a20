// Stand-in for the audit library's recorder (a database in the product): keeps each record in memory.
namespace CYDETRA.Audit;

/// <summary>
/// Keeps every action it is given, in order, with whether it succeeded. Register it as
/// <see cref="IRecordAuditableActions"/> (a singleton, to keep the records across requests).
/// </summary>
public class InMemoryAuditRecorder : IRecordAuditableActions
{
    private readonly List<AuditRecord> records = new();

    public IReadOnlyList<AuditRecord> Records
    {
        get
        {
            lock (this.records)
            {
                return this.records.ToList();
            }
        }
    }

    public Task RecordSuccess(IAuditEventArguments arguments) => this.Record(arguments, true);

    public Task RecordFailure(IAuditEventArguments arguments) => this.Record(arguments, false);

    private Task Record(IAuditEventArguments arguments, bool succeeded)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        var record = new AuditRecord(succeeded, arguments.Actor, arguments.Action, arguments.Resource, arguments.Description, DateTime.UtcNow);
        lock (this.records)
        {
            this.records.Add(record);
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// One kept audit record.
/// </summary>
public record AuditRecord(bool Succeeded, ResourceActor Actor, string Action, AuditableResource Resource, FormattedString Description, DateTime RecordedAt);
