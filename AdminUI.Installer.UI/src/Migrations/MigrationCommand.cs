/*
 * Turns six constructor values into an argument array for an external tool and passes it, with a
 * working directory, to an IProcessRunner, mapping the result to an ActionResult. Execute and
 * ExecuteWithMigrationHistoryInsert build the same arguments except for the trailing -takeControl
 * flag, and both go through ProcessMigration. Nothing is changed after construction, so each call
 * starts a separate run.
 */
namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the external tool with -migrate for a single schema type.
    /// </summary>
    public class MigrationCommand : IMigrationCommand
    {
        /// <summary>
        /// Set once in the constructor and used only by ProcessMigration.
        /// </summary>
        private IProcessRunner processRunner;

        public string Dll { get; }

        public string Directory { get; }

        public string MigrationType { get; }

        public string DbProvider { get; }

        public string ConnectionString { get; }

        /// <summary>
        /// A null for any argument throws ArgumentNullException, so an instance always holds all
        /// six values; the type argument is stored as MigrationType.
        /// </summary>
        public MigrationCommand(
            string dll,
            string directory,
            IProcessRunner processRunner,
            string type,
            string dbProvider,
            string connectionString)
        {
            this.Dll = dll ?? throw new ArgumentNullException(nameof(dll));
            this.Directory = directory ?? throw new ArgumentNullException(nameof(directory));
            this.processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));
            this.MigrationType = type ?? throw new ArgumentNullException(nameof(type));
            this.DbProvider = dbProvider ?? throw new ArgumentNullException(nameof(dbProvider));
            this.ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public async Task<ActionResult> Execute()
        {
            // The dll path comes first, followed by flag and value pairs. The connection string is
            // wrapped in double quotes so it reaches the tool as one argument, e.g.
            // Server=a;Database=b becomes "Server=a;Database=b".
            var arguments = new[]
            {
               this.Dll,
               "-migrate",
               this.MigrationType,
               "-dbProvider",
               this.DbProvider,
               "-connectionString",
               $"\"{this.ConnectionString}\"",
            };

            return await this.ProcessMigration(arguments);
        }

        /// <summary>
        /// Adds -takeControl. The runner uses this only when the schema already exists and
        /// migration history insert is on.
        /// </summary>
        public async Task<ActionResult> ExecuteWithMigrationHistoryInsert()
        {
            var arguments = new[]
            {
               this.Dll,
               "-migrate",
               this.MigrationType,
               "-dbProvider",
               this.DbProvider,
               "-connectionString",
               $"\"{this.ConnectionString}\"",
               "-takeControl",
            };

            return await this.ProcessMigration(arguments);
        }

        /// <summary>
        /// Only MigrationFailedException becomes a failure result. Any other exception from the
        /// runner propagates to the caller.
        /// </summary>
        private async Task<ActionResult> ProcessMigration(string[] args)
        {
            // Read only on the success path, where the awaited output has already replaced it.
            var output = string.Empty;
            try
            {
                output = await this.processRunner.Run(args, this.Directory);
            }
            catch (MigrationFailedException e)
            {
                return ActionResult.Failure(e.Message);
            }

            // The tool's console output becomes the success message, which the runner joins line
            // by line with other outcomes.
            return ActionResult.Success(output);
        }
    }
}
