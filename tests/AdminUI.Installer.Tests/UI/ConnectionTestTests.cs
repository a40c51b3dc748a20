extern alias ui;

using System;
using System.Threading.Tasks;
using ui::AdminUI.Installer.UI.Migrations;
using ui::AdminUI.Installer.UI.States;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class ConnectionTestTests
    {
        /// <summary>
        /// Nothing listens on port 1 of this machine.
        /// </summary>
        [Theory]
        [InlineData("SqlServer", "Server=127.0.0.1,1;User Id=sa;Password=x;Connect Timeout=5")]
        [InlineData("MySql", "Server=127.0.0.1;Port=1;Uid=root;Pwd=x;Connection Timeout=5")]
        [InlineData("PostgreSql", "Host=127.0.0.1;Port=1;Username=postgres;Password=x;Timeout=5")]
        [InlineData("PostgreSql", "not a connection string")]
        public async Task ConfigAndAuditing_ReportTheFailureOfARealConnection(string provider, string connectionString)
        {
            var harness = new InstallerHarness();
            harness.Settings.DbProvider = provider;
            var config = harness.GoTo<IConfig>();
            config.IdentityServerConnection = connectionString;
            var auditing = harness.GoTo<IAuditing>();
            auditing.AuditConnection = connectionString;

            // The config step's task is built explicitly before it is started; the auditing step
            // starts its own.
            config.TestConnectionStringTask = config.CreateIdentityServerObservable();
            await config.StartTestConnectionStringTask();
            await auditing.StartTestAuditConnectionStringTask();

            // A refused port, a timeout and an unparsable string must all reach the same generic
            // message on both steps.
            foreach (var task in new[] { config.TestConnectionStringTask, auditing.TestConnectionStringTask })
            {
                Assert.Equal(ActionState.Failed, task.State);
                Assert.Equal(ui::TestConnectionCommandMessages.TestConnectionStringErrorMessage, task.Outcome);
            }
        }

        [Fact]
        public async Task SqlServer_SuggestsASingleBackslashForALocalInstance()
        {
            // The source "\\\\" is two backslashes in the connection string; the suggestion
            // collapses them to one. The short timeout bounds the failing attempt.
            var result = await new TestConnectionCommand("SqlServer", "Server=.\\\\NOSUCHINSTANCE;Connect Timeout=2").Execute();

            Assert.False(result.Successful);
            Assert.EndsWith("Did you mean: Server=.\\NOSUCHINSTANCE;Connect Timeout=2?", result.Outcome);
        }

        /// <summary>
        /// Runs where ADMINUI_TEST_POSTGRES holds a connection string to a PostgreSQL server.
        /// </summary>
        [PostgresFact]
        public async Task PostgreSql_ConnectsToARunningServer()
        {
            var harness = new InstallerHarness();
            harness.Settings.DbProvider = "PostgreSql";
            var auditing = harness.GoTo<IAuditing>();
            auditing.AuditConnection = Environment.GetEnvironmentVariable(PostgresFactAttribute.Variable);

            await auditing.StartTestAuditConnectionStringTask();

            // The outcome is compared as exact text.
            Assert.Equal("Connected Successfully", auditing.TestConnectionStringTask.Outcome);
            Assert.Equal(ActionState.Complete, auditing.TestConnectionStringTask.State);
        }

        private sealed class PostgresFactAttribute : FactAttribute
        {
            public const string Variable = "ADMINUI_TEST_POSTGRES";

            public PostgresFactAttribute()
            {
                // Setting Skip here makes xUnit report the test as skipped, not failed, when the
                // variable is unset or empty.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(Variable)))
                {
                    this.Skip = Variable + " is not set";
                }
            }
        }
    }
}
