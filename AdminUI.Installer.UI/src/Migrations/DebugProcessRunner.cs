namespace AdminUI.Installer.UI.Migrations
{
    using System.Threading.Tasks;

    /// <summary>
    /// Used by the debug runner: logs the migration tool's command line instead of running it.
    /// </summary>
    public class DebugProcessRunner : ProcessRunner
    {
        private readonly Services.IShellService shellService;

        public DebugProcessRunner(Services.IShellService shellService)
        {
            this.shellService = shellService ?? throw new System.ArgumentNullException(nameof(shellService));
        }

        public override Task<string> Run(string[] args, string directory)
        {
            var commandLine = $"{directory}> {this.FileName} {string.Join(" ", args)}";
            this.shellService.Log(commandLine);
            return Task.FromResult(commandLine);
        }
    }
}
