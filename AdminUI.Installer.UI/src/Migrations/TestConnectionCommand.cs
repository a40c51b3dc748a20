/*
 * Tests whether a configured database can be reached by building a provider-specific DbConnection
 * and opening it. TestConnectionCommand picks the ADO.NET factory from the provider name, assigns
 * the connection string and opens the connection through an IConnectionStringOpener. Any exception
 * becomes a failure result with a hint. The two-argument constructor uses the real opener, and the
 * three-argument one accepts another. TestConnectionStringRunner builds a fresh command per call
 * from the current shell settings, one for each of the IdentityServer, audit and Identity
 * connection strings.
 */
namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Data.Common;
    using System.Threading.Tasks;
    using global::MySql.Data.MySqlClient;
    using Models;
    using Npgsql;

    public class TestConnectionCommand
    {
        public string DbProvider { get; }

        public string ConnectionString { get; }

        public IConnectionStringOpener ConnectionStringOpener { get; }

        public TestConnectionCommand(string dbProvider, string connectionString)
        {
            this.DbProvider = dbProvider ?? throw new ArgumentNullException(nameof(dbProvider));
            this.ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            this.ConnectionStringOpener = new ConnectionStringOpener();
        }

        public TestConnectionCommand(string dbProvider, string connectionString, IConnectionStringOpener connectionStringOpener)
        {
            this.DbProvider = dbProvider ?? throw new ArgumentNullException(nameof(dbProvider));
            this.ConnectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            this.ConnectionStringOpener = connectionStringOpener ?? throw new ArgumentNullException(nameof(connectionStringOpener));
        }

        public async Task<ActionResult> Execute()
        {
            return await this.TestConnectionString();
        }

        public async Task<ActionResult> TestConnectionString()
        {
            try
            {
                // Creating the connection happens inside the try, so an unregistered factory or a
                // connection string the provider rejects is reported like a failed open. The using
                // disposes the connection whether or not opening succeeds.
                using (var dbConnection = this.CheckConnectionString())
                {
                    await this.ConnectionStringOpener.OpenConnection(dbConnection);
                    return ActionResult.Success("Connected Successfully");
                }
            }
            catch
            {
                // Any exception type leads here. The C# literal below is a dot followed by two
                // backslash characters, as in a server name typed with a doubled backslash. Only
                // for SqlServer does that match swap in the extended message built from the
                // connection string.
                var connectionFailureMessage = "Connection Failed - Please check format of your connection string and if the login details are correct for the database.";
                if (DbProvider == DatabaseConstants.SqlServer && ConnectionString.Contains(".\\\\"))
                {
                    connectionFailureMessage = TestConnectionCommandMessages.ExtendedMessage(this.ConnectionString);
                }
                return ActionResult.Failure(connectionFailureMessage);
            }
        }

        /// <summary>
        /// Builds an unopened connection for DbProvider. The case labels are the DatabaseConstants
        /// provider values; any other value, including one differing only in letter case, falls
        /// back to the SqlServer factory.
        /// </summary>
        public DbConnection CheckConnectionString()
        {
            DbConnection connection;

            switch (this.DbProvider)
            {
                case "SqlServer":
                    // GetFactory looks the client up by invariant name among the registered
                    // factories and throws if none is registered; TestConnectionString catches
                    // that.
                    connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
                    break;
                case "MySql":
                    connection = MySqlClientFactory.Instance.CreateConnection();
                    break;
                case "PostgreSql":
                    connection = NpgsqlFactory.Instance.CreateConnection();
                    break;
                default:
                    connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
                    break;
            }

            // The provider parses the string on assignment, so a malformed one can throw here
            // before any network call.
            connection.ConnectionString = ConnectionString;

            return connection;
        }
    }

    public class ConnectionStringOpener : IConnectionStringOpener
    {
        public async Task OpenConnection(DbConnection dbConnection)
        {
            await dbConnection.OpenAsync();
        }
    }

    public class TestConnectionStringRunner : ITestConnectionStringRunner
    {
        private readonly Services.IShellService shellService;

        public TestConnectionStringRunner(Services.IShellService shellService)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        public async Task<ActionResult> RunIdentityServerTest()
        {
            // Each run reads the settings at call time, and all three tests share the single
            // DbProvider setting.
            var command = new TestConnectionCommand(this.shellService.Settings.DbProvider, this.shellService.Settings.IdentityServerConnectionString);
            return await command.Execute();
        }

        public async Task<ActionResult> RunAuditTest()
        {
            var command = new TestConnectionCommand(this.shellService.Settings.DbProvider, this.shellService.Settings.AdminUiSettings.AuditConnectionString);
            return await command.Execute();
        }

        public async Task<ActionResult> RunIdentityTest()
        {
            var command = new TestConnectionCommand(this.shellService.Settings.DbProvider, this.shellService.Settings.IdentityConnectionString);
            return await command.Execute();
        }
    }
}
