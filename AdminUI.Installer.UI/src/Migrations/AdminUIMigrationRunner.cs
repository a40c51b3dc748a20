/*
 * Runs the installer's database migration steps and folds each step's results into one
 * ActionResult. Each step gets its commands from the injected factory. The IdentityServer and
 * Identity steps first await a schema check per store, then pick for that store a normal
 * migration, a migration that also inserts migration history, or nothing. Migrations within a step
 * run concurrently through Task.WhenAll. A step succeeds only when every collected result
 * succeeded, and then its outcomes are joined one per line; otherwise the first failing result in
 * the list is returned unchanged.
 */
namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Services;

    public class AdminUIMigrationRunner : IAdminUIMigrationRunner
    {
        private readonly IMigrationCommandFactory commandFactory;
        private readonly IShellService shellService;

        public AdminUIMigrationRunner(IMigrationCommandFactory commandFactory, IShellService shellService)
        {
            this.commandFactory = commandFactory ?? throw new ArgumentNullException(nameof(commandFactory));
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        public async Task<ActionResult> RunAdminUIMigration()
        {
            // These three stores get no schema check, so all three migrations run, concurrently.
            // Task.WhenAll returns results in the order the tasks were passed. That order fixes
            // the order of the joined outcomes and decides which failure is reported when several
            // fail.
            var extendedConfigurationMigration = this.commandFactory.BuildIdentityServer("ExtendedConfiguration");
            var samlConfigurationMigration = this.commandFactory.BuildIdentityServer("Saml");
            var wsFedConfigurationMigration = this.commandFactory.BuildIdentityServer("WsFed");

            var results = await Task.WhenAll(extendedConfigurationMigration.Execute(), samlConfigurationMigration.Execute(), wsFedConfigurationMigration.Execute());

            if (results.All(x => x.Successful))
            {
                return ActionResult.Success(this.JoinOutcomes(results.Select(x => x.Outcome)));
            }

            // Only the first failure is returned; the outcomes of the migrations that succeeded
            // are dropped in this case.
            return results.First(x => !x.Successful);
        }

        public async Task<ActionResult> RunIdentityServerMigrations()
        {  
            // Read once per call from the shell settings; it only matters for a store whose schema
            // check reported Skipped.
            bool runIdentityServerMigrationWithMigrationHistoryInsert = this.shellService.Settings.AdminUiSettings.InsertIdentityServerMigrationHistory;

            var configurationMigration = this.commandFactory.BuildIdentityServer("Configuration");
            // Both checks are awaited one after the other before any migration task is started
            // here.
            var configurationSchemaCheck = await this.commandFactory.BuildSchemaChecker("Configuration").Execute();
            var operationalMigration = this.commandFactory.BuildIdentityServer("Operational");
            var operationalSchemaCheck = await this.commandFactory.BuildSchemaChecker("Operational").Execute();

            var identityServerMigrationTasks = new System.Collections.Generic.List<Task<ActionResult>>();

            // For each store, a check that succeeded without skipping queues the normal migration.
            // A check that succeeded with Skipped queues the history-insert variant only when the
            // setting is on, and otherwise queues nothing. A failed check queues nothing, and its
            // failure is returned below. Example: if Configuration is skipped with the setting off
            // and Operational reports its schema absent, only the Operational migration runs.
            if (configurationSchemaCheck.Successful)
            {
                if(!configurationSchemaCheck.Skipped)
                {
                   identityServerMigrationTasks.Add(configurationMigration.Execute());
                }
            }

            if (configurationSchemaCheck.Successful && configurationSchemaCheck.Skipped)
            {
                if (runIdentityServerMigrationWithMigrationHistoryInsert)
                {
                    identityServerMigrationTasks.Add(configurationMigration.ExecuteWithMigrationHistoryInsert());
                }
            }

            if (operationalSchemaCheck.Successful)
            {
                if (!operationalSchemaCheck.Skipped)   
                {
                    identityServerMigrationTasks.Add(operationalMigration.Execute());
                }   
            }

            if (operationalSchemaCheck.Successful && operationalSchemaCheck.Skipped)
            {
                if (runIdentityServerMigrationWithMigrationHistoryInsert)
                {
                    identityServerMigrationTasks.Add(operationalMigration.ExecuteWithMigrationHistoryInsert());
                }
            }

            // With no tasks queued, WhenAll completes at once with an empty array, so the list
            // then holds only the two check results.
            var identityServerResults = (await Task.WhenAll(identityServerMigrationTasks)).ToList();
            identityServerResults.Add(configurationSchemaCheck);
            identityServerResults.Add(operationalSchemaCheck);

            if (identityServerResults.All(x => x.Successful))
            {
                return ActionResult.Success(this.JoinOutcomes(identityServerResults.Select(x => x.Outcome)));
            }

            // Migration results precede the checks in this list, so a failed migration is reported
            // ahead of a failed check.
            return identityServerResults.First(x => !x.Successful);
        }

        public async Task<ActionResult> RunIdentityMigration()
        {
            bool runIdentityMigrationWithMigrationHistoryInsert = this.shellService.Settings.AdminUiSettings.InsertIdentityMigrationHistory;

            var identityMigration = this.commandFactory.BuildIdentity("Identity");
            // The same per-store decision as in the IdentityServer step, applied to the single
            // Identity store and driven by InsertIdentityMigrationHistory.
            var identitySchemaCheck = await this.commandFactory.BuildSchemaChecker("Identity").Execute();

            var IdentityMigrationTasks = new System.Collections.Generic.List<Task<ActionResult>>();

            if (identitySchemaCheck.Successful)
            {
                if (!identitySchemaCheck.Skipped)
                {
                    IdentityMigrationTasks.Add(identityMigration.Execute());
                }
            }

            if (identitySchemaCheck.Successful && identitySchemaCheck.Skipped)
            {
                if (runIdentityMigrationWithMigrationHistoryInsert)
                {
                    IdentityMigrationTasks.Add(identityMigration.ExecuteWithMigrationHistoryInsert());
                }
            }

            // The check is appended after the migration, as in the IdentityServer step, so that a
            // failed check fails the step and its message appears in the joined output.
            var Results = (await Task.WhenAll(IdentityMigrationTasks)).ToList();
            Results.Add(identitySchemaCheck);

            if (Results.All(x => x.Successful))
            {
                return ActionResult.Success(this.JoinOutcomes(Results.Select(x => x.Outcome)));
            }

            return Results.First(x => !x.Successful);
        }

        public async Task<ActionResult> RunAuditMigration()
        {
            // Auditing has no schema check and no history-insert variant; the command's result is
            // returned as it is.
            var auditingMigration = this.commandFactory.BuildAudit("Audit");
            return await auditingMigration.Execute();
        }

        private string JoinOutcomes(System.Collections.Generic.IEnumerable<string> outcomes)
        {
            // Example: outcomes "A" and "B" give "A", the platform newline, then "B".
            return string.Join(System.Environment.NewLine, outcomes.ToArray());
        }
    }
}
