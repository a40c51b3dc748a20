namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.IO;
    using Services;

    /// <summary>
    /// The migration tool sits in the Migrations folder of the AdminUI install and takes the
    /// provider and connection string of the database it works on.
    /// </summary>
    public class MigrationCommandFactory : IMigrationCommandFactory
    {
        public const string MigrationsDirectory = "Migrations";
        public const string MigrationsDll = "AdminUI.Migrations.dll";
        public const string IdentitySchema = "Identity";

        private readonly IShellService shellService;
        private readonly IProcessRunner processRunner;

        public MigrationCommandFactory(IShellService shellService, IProcessRunner processRunner)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));
        }

        public IMigrationCommand BuildIdentityServer(string type) => this.BuildMigration(type, this.shellService.Settings.IdentityServerConnectionString);

        public IMigrationCommand BuildIdentity(string type) => this.BuildMigration(type, this.shellService.Settings.IdentityConnectionString);

        public IMigrationCommand BuildAudit(string type) => this.BuildMigration(type, this.shellService.Settings.AdminUiSettings.AuditConnectionString);

        /// <summary>
        /// The Identity schema is checked on the Identity database, every other schema on the
        /// IdentityServer database.
        /// </summary>
        public ISchemaCheckerCommand BuildSchemaChecker(string type)
        {
            var settings = this.shellService.Settings;
            var connectionString = type == IdentitySchema ? settings.IdentityConnectionString : settings.IdentityServerConnectionString;
            return new SchemaCheckerCommand(MigrationsDll, this.Directory, this.processRunner, type, settings.DbProvider, connectionString);
        }

        private IMigrationCommand BuildMigration(string type, string connectionString)
        {
            return new MigrationCommand(MigrationsDll, this.Directory, this.processRunner, type, this.shellService.Settings.DbProvider, connectionString);
        }

        /// <summary>
        /// The install location may be the AdminUI folder itself (read from an existing install)
        /// or its parent (chosen in the wizard).
        /// </summary>
        private string Directory
        {
            get
            {
                var location = this.shellService.Settings.InstallLocation.TrimEnd('\\');
                if (!location.EndsWith(PlanCommand.AdminUIDir))
                {
                    location += "\\" + PlanCommand.AdminUIDir;
                }

                return location + "\\" + MigrationsDirectory;
            }
        }
    }
}
