namespace AdminUI.Installer.UI.Migrations
{
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the migrations of each database.
    /// </summary>
    public interface IAdminUIMigrationRunner
    {
        Task<ActionResult> RunAdminUIMigration();

        Task<ActionResult> RunIdentityServerMigrations();

        Task<ActionResult> RunIdentityMigration();

        Task<ActionResult> RunAuditMigration();
    }
}
