extern alias ui;

using System.Linq;
using System.Threading.Tasks;
using ui::AdminUI.Installer.UI.Migrations;
using ui::AdminUI.Installer.UI.Services;
using ui::AdminUI.Installer.UI.States;
using Xunit;

namespace AdminUI.Installer.Tests.UI
{
    public class MigrationsTests
    {
        private const string Tool = "AdminUI.Migrations.dll";

        /// <summary>
        /// Builds the tool's output: some text, then the verdict JSON between the start and end
        /// markers. Bools are lowercased because bool.ToString() gives "True", and "{{" escapes a
        /// literal brace. Schema(true, false, "Identity") gives "IsValid":false,"Exists":true.
        /// </summary>
        private static string Schema(bool exists, bool valid, string type, string errors = "null") =>
            $"Checking...\nSchemaCheckerResultStart {{\"IsValid\":{valid.ToString().ToLower()},\"Exists\":{exists.ToString().ToLower()},\"ErrorMessages\":{errors},\"SchemaType\":\"{type}\"}} SchemaCheckerResultEnd\n";

        [Fact]
        public async Task Migrations_RunTheToolAndMarkEachActionByItsResult()
        {
            var harness = new InstallerHarness();
            var settings = harness.Settings;
            settings.InstallLocation = @"C:\Apps";
            settings.IdentityConnectionString = "id-cs";
            settings.IdentityServerConnectionString = "is-cs";
            settings.AdminUiSettings.AuditConnectionString = "audit-cs";
            // Output chosen by argument: Identity is missing but valid, Configuration exists and
            // is valid, Operational exists but is invalid, and migrating Audit throws.
            harness.Runner.Output = args =>
            {
                if (args.Contains("-schema Identity")) return Schema(false, true, "Identity");
                if (args.Contains("-schema Configuration")) return Schema(true, true, "Configuration");
                if (args.Contains("-schema Operational")) return Schema(true, false, "Operational", "[\"Table Clients is missing\",\"Table Keys is missing\"]");
                if (args.Contains("-migrate Audit")) throw new MigrationFailedException("Audit database unreachable");
                return "Migrated";
            };

            var migrations = harness.GoTo<IMigrations>();
            await migrations.StartMigrations();

            // Each task's state is checked in order; a failure does not stop the tasks after it.
            Assert.Equal("Complete Failed Complete Failed", string.Join(" ", migrations.Tasks.Select(t => t.State)));
            // The schema's error messages are joined with ", " to form the outcome.
            Assert.Equal("Table Clients is missing, Table Keys is missing", migrations.Tasks[1].Outcome);
            // A thrown migration failure gives its message as the outcome.
            Assert.Equal("Audit database unreachable", migrations.Tasks[3].Outcome);
            Assert.Contains($"{Tool} -migrate Identity -dbProvider SqlServer -connectionString \"id-cs\"", harness.Runner.Runs);
            Assert.Contains($"{Tool} -migrate Configuration -dbProvider SqlServer -connectionString \"is-cs\" -takeControl", harness.Runner.Runs);
            Assert.Contains($"{Tool} -schema Operational -dbProvider SqlServer -connectionString \"is-cs\"", harness.Runner.Runs);
            // An invalid schema is reported and never migrated.
            Assert.DoesNotContain(harness.Runner.Runs, run => run.Contains("-migrate Operational"));
            Assert.Contains($"{Tool} -migrate Saml -dbProvider SqlServer -connectionString \"is-cs\"", harness.Runner.Runs);
            Assert.Contains($"{Tool} -migrate Audit -dbProvider SqlServer -connectionString \"audit-cs\"", harness.Runner.Runs);
            // Only one working folder is recorded, derived from the install location: C:\Apps +
            // \AdminUI\Migrations.
            Assert.Equal(new[] { @"C:\Apps\AdminUI\Migrations" }, harness.Runner.Directories);

            harness.Wizard.ViewModel.Next.Execute(null);
            var complete = Assert.IsAssignableFrom<IComplete>(harness.Wizard.CurrentState);
            // One failed task is enough to mark the migrations unsuccessful.
            Assert.False(complete.MigrationsSuccessful);
        }

        /// <summary>
        /// From the modify screen, the folder comes from the registry's program location and the
        /// connection strings from the installed appsettings.json, not from the wizard settings.
        /// </summary>
        [Fact]
        public async Task Migrations_FromTheModifyScreen_RunInTheInstalledProgramsFolder()
        {
            var harness = new InstallerHarness();
            harness.Registry.Values[RegistryManager.ProgramLocation] = @"D:\Tools\AdminUI";
            harness.ExistingInstall.Add(@"D:\Tools\AdminUI\Web.config", "<configuration />");
            harness.ExistingInstall.Add(@"D:\Tools\AdminUI\appsettings.json", "{\"IdentityConnectionString\":\"id-cs\",\"IdentityServerConnectionString\":\"is-cs\",\"AuditRecordsConnectionString\":\"audit-cs\",\"DbProvider\":\"SqlServer\"}");
            harness.Runner.Output = args => args.Contains("-schema") ? Schema(false, true, "Identity") : "Migrated";

            harness.GoTo<IModifyInstall>();
            harness.Wizard.ViewModel.RunMigrations.Execute(null);
            // Pressed twice, yet only D:\Tools\AdminUI\Migrations is recorded.
            harness.Wizard.ViewModel.RunMigrations.Execute(null);
            await Assert.IsAssignableFrom<IMigrations>(harness.Wizard.CurrentState).StartMigrations();

            Assert.Equal(new[] { @"D:\Tools\AdminUI\Migrations" }, harness.Runner.Directories);
        }

        /// <summary>
        /// Exists and valid: success, and skipped. Missing: success, not skipped, so the migration
        /// runs. Invalid: failure, "Schema Mismatch".
        /// </summary>
        [Theory]
        [InlineData(true, true, true, "Database already contains Identity schema. Skipping Migration.")]
        [InlineData(false, true, false, "Database does not contain Identity schema.")]
        [InlineData(true, false, false, "Schema Mismatch")]
        public async Task SchemaChecker_ReadsTheVerdictBetweenItsMarkers(bool exists, bool valid, bool skipped, string outcome)
        {
            var runner = new FakeProcessRunner { Output = args => Schema(exists, valid, "Identity") };

            var result = await new SchemaCheckerCommand(Tool, "dir", runner, "Identity", "SqlServer", "cs").Execute();

            Assert.Equal(valid, result.Successful);
            Assert.Equal(skipped, result.Skipped);
            Assert.Equal(outcome, result.Outcome);
        }

        /// <summary>
        /// With no markers, or a start marker but no end, the check fails and the whole output
        /// becomes the outcome.
        /// </summary>
        [Theory]
        [InlineData("Unhandled exception: login failed")]
        [InlineData("SchemaCheckerResultStart\nUnhandled exception: login failed")]
        public async Task SchemaChecker_FailsWithTheToolsOutputWhenTheMarkersAreMissing(string output)
        {
            var runner = new FakeProcessRunner { Output = args => output };

            var result = await new SchemaCheckerCommand(Tool, "dir", runner, "Identity", "SqlServer", "cs").Execute();

            Assert.False(result.Successful);
            Assert.Equal(output, result.Outcome);
        }

        /// <summary>
        /// An existing valid Identity schema is migrated with -takeControl only when history is to
        /// be inserted; otherwise no migration runs at all.
        /// </summary>
        [Theory]
        [InlineData(true, "-takeControl")]
        [InlineData(false, null)]
        public async Task IdentityMigration_TakesControlOfAnExistingSchemaOnlyWhenHistoryIsInserted(bool insertHistory, string expected)
        {
            var harness = new InstallerHarness();
            harness.Settings.AdminUiSettings.InsertIdentityMigrationHistory = insertHistory;
            harness.Settings.IdentityConnectionString = "id-cs";
            harness.Runner.Output = args => args.Contains("-schema") ? Schema(true, true, "Identity") : "Migrated";

            var result = await harness.Container.GetInstance<IAdminUIMigrationRunner>().RunIdentityMigration();

            Assert.True(result.Successful);
            var migrate = harness.Runner.Runs.Where(run => run.Contains("-migrate")).ToList();
            Assert.Equal(expected == null ? 0 : 1, migrate.Count);
            // With no migrate runs the list is empty, so the null expected value is never
            // compared.
            Assert.All(migrate, run => Assert.EndsWith(expected, run));
        }

        /// <summary>
        /// When the schema check fails, no migration is attempted, and the tool's output is the
        /// outcome.
        /// </summary>
        [Fact]
        public async Task IdentityMigration_FailsWhenItsSchemaCheckFails()
        {
            var harness = new InstallerHarness();
            harness.Settings.IdentityConnectionString = "id-cs";
            harness.Runner.Output = args => "Unhandled exception: login failed";

            var result = await harness.Container.GetInstance<IAdminUIMigrationRunner>().RunIdentityMigration();

            Assert.False(result.Successful);
            Assert.Equal("Unhandled exception: login failed", result.Outcome);
        }
    }
}
