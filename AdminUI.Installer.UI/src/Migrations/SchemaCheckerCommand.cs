/*
 * Checks whether a database already holds a given schema by running an external tool through the
 * process runner and reading a JSON verdict from its output. Execute assembles the command-line
 * arguments. CheckSchema runs them in Directory and maps the parsed verdict to success, skip or
 * failure. ParseValidationResultLog cuts out and deserializes the JSON found between two text
 * markers. Missing markers end up as a failure result, while a JSON error is written to the
 * console and rethrown to the caller.
 */
namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public class SchemaCheckerCommand : ISchemaCheckerCommand
    {
        private IProcessRunner processRunner;

        public string Dll { get; }

        public string Directory { get; }

        public string MigrationType { get; }

        public string DbProvider { get; }

        public string ConnectionString { get; }

        public SchemaCheckerCommand(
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
            // Only the connection string is wrapped in double quotes, so that a value such as
            // Server=x; Database=y stays a single argument despite its spaces and semicolons.
            var arguments = new[]
            {
               this.Dll,
               "-schema",
               this.MigrationType,
               "-dbProvider",
               this.DbProvider,
               "-connectionString",
               $"\"{this.ConnectionString}\"",
            };

            return await this.CheckSchema(arguments);
        }

        private async Task<ActionResult> CheckSchema(string[] args)
        {
            string output;

            try
            {
                output = await this.processRunner.Run(args, this.Directory);
                var parsedResult = ParseValidationResultLog(output);
                
                    // The verdicts map as follows. Absent and valid gives success. Present and
                    // valid gives skip, which the migration runner uses to avoid re-creating the
                    // schema. Present and invalid gives failure, carrying the tool's error
                    // messages joined by commas, or "Schema Mismatch" when it sent none.
                    if (!parsedResult.Exists && parsedResult.IsValid)
                    {
                        return ActionResult.Success($"Database does not contain {parsedResult.SchemaType} schema.");
                    }
                    
                    if (parsedResult.Exists && parsedResult.IsValid)
                    {
                        return ActionResult.Skip($"Database already contains {parsedResult.SchemaType} schema. Skipping Migration.");
                    }
                
                    if (parsedResult.Exists && !parsedResult.IsValid)
                    {
                        return parsedResult.ErrorMessages ==null ?
                            ActionResult.Failure($"Schema Mismatch") : 
                            ActionResult.Failure(string.Join(", ", parsedResult.ErrorMessages));
                    }
            }
            catch (MigrationFailedException e)
            {
                // Only MigrationFailedException is caught here, which covers the missing-marker
                // case from ParseValidationResultLog; any other exception, including a JSON error,
                // reaches the caller.
                return ActionResult.Failure(e.Message);
            }

            // Reached when the verdict is absent and invalid; the raw tool output is then returned
            // as a success message.
            return ActionResult.Success(output);
        }

        public SchemaValidationDto ParseValidationResultLog(string log)
        {
            // The output is rejected when either marker is missing, so the index arithmetic below
            // always has both.
            if (!log.Contains("SchemaCheckerResultStart") || !log.Contains("SchemaCheckerResultEnd"))
            {
                throw new MigrationFailedException(log);
            }

            // The JSON runs from just after the first start marker to the last end marker, then is
            // trimmed. Example: "x SchemaCheckerResultStart {"Exists":true} SchemaCheckerResultEnd
            // y" yields {"Exists":true}.
            var jsonStart = log.IndexOf("SchemaCheckerResultStart", StringComparison.CurrentCultureIgnoreCase) + "SchemaCheckerResultStart".Length;
            var jsonEnd = log.LastIndexOf("SchemaCheckerResultEnd", StringComparison.CurrentCultureIgnoreCase);
            var json = log.Substring(jsonStart, jsonEnd - jsonStart).Trim();
            
            try
            {
                return JsonConvert.DeserializeObject<SchemaValidationDto>(json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }
    }

    /// <summary>
    /// Shape of the tool's JSON verdict. Newtonsoft matches member names ignoring case, and
    /// booleans missing from the JSON stay false, so {} reads as absent and invalid.
    /// </summary>
    public class SchemaValidationDto
    {
        public bool IsValid { get; set; }
        public bool Exists { get; set; }
        public System.Collections.Generic.IEnumerable<string> ErrorMessages { get; set; }
        public string SchemaType { get; set; }
    }
}
