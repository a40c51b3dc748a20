// Stand-in for the audit library's resource: the kind of resource acted on and, where known, its id.
namespace CYDETRA.Audit;

/// <summary>
/// The resource an audited action was performed on.
/// </summary>
public class AuditableResource
{
    public AuditableResource(string type, string? id = null)
    {
        this.Type = type;
        this.Id = id;
    }

    public string Type { get; }

    public string? Id { get; }
}
