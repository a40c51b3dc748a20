namespace AdminUI.Installer.UI.Migrations
{
    /// <summary>
    /// Builds the migration tool's commands for each database, from the installation settings.
    /// </summary>
    public interface IMigrationCommandFactory
    {
        IMigrationCommand BuildIdentityServer(string type);

        IMigrationCommand BuildIdentity(string type);

        IMigrationCommand BuildAudit(string type);

        ISchemaCheckerCommand BuildSchemaChecker(string type);
    }
}
