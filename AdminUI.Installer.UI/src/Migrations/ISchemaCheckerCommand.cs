namespace AdminUI.Installer.UI.Migrations
{
    using System.Threading.Tasks;

    /// <summary>
    /// Asks the migration tool whether a schema exists and is valid.
    /// </summary>
    public interface ISchemaCheckerCommand
    {
        Task<ActionResult> Execute();
    }
}
