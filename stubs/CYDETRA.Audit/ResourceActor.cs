// Stand-in for the audit library's actor: the kind of actor ("User", "Machine"), its id and its name.
namespace CYDETRA.Audit;

/// <summary>
/// The one who performed an audited action.
/// </summary>
public class ResourceActor
{
    public ResourceActor(string type, string? id, string? name)
    {
        this.Type = type;
        this.Id = id;
        this.Name = name;
    }

    public string Type { get; }

    public string? Id { get; }

    public string? Name { get; }
}
