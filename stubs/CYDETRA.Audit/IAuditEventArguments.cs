// Stand-in for the audit library's description of one audited action: who did what to which resource.
namespace CYDETRA.Audit;

/// <summary>
/// One audited action: the actor, the action's name, the resource acted on and a description.
/// </summary>
public interface IAuditEventArguments
{
    ResourceActor Actor { get; }

    string Action { get; }

    AuditableResource Resource { get; }

    FormattedString Description { get; }
}
