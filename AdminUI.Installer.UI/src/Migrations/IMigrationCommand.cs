namespace AdminUI.Installer.UI.Migrations
{
    using System.Threading.Tasks;

    /// <summary>
    /// Migrates one schema with the migration tool.
    /// </summary>
    public interface IMigrationCommand
    {
        Task<ActionResult> Execute();

        Task<ActionResult> ExecuteWithMigrationHistoryInsert();
    }
}
