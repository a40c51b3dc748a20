namespace AdminUI.Installer.UI.Migrations
{
    using System.Threading.Tasks;

    /// <summary>
    /// Tests each connection string the wizard holds.
    /// </summary>
    public interface ITestConnectionStringRunner
    {
        Task<ActionResult> RunIdentityServerTest();

        Task<ActionResult> RunAuditTest();

        Task<ActionResult> RunIdentityTest();
    }
}
