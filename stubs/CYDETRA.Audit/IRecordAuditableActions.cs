// Stand-in for the audit library's recorder interface: records an action as succeeded or failed.
namespace CYDETRA.Audit;

/// <summary>
/// Records audited actions, each as a success or a failure.
/// </summary>
public interface IRecordAuditableActions
{
    Task RecordSuccess(IAuditEventArguments arguments);

    Task RecordFailure(IAuditEventArguments arguments);
}
