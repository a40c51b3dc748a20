namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs the migration tool with dotnet, and opens links through the shell.
    /// </summary>
    public class ProcessRunner : IProcessRunner
    {
        public const string DotnetHost = "dotnet";
        public const string ErrorEmailSubject = "AdminUI installation error";

        /// <summary>
        /// A non-zero exit code fails the run with the tool's error output, or its standard output
        /// when that is empty.
        /// </summary>
        public virtual async Task<string> Run(string[] args, string directory)
        {
            if (args is null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            var startInfo = new ProcessStartInfo(this.FileName, string.Join(" ", args))
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                await Task.Run(() => process.WaitForExit()).ConfigureAwait(false);

                if (process.ExitCode != 0)
                {
                    var errorText = await error.ConfigureAwait(false);
                    throw new MigrationFailedException(string.IsNullOrWhiteSpace(errorText) ? await output.ConfigureAwait(false) : errorText);
                }

                return await output.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The program the arguments are given to; the first argument is the tool's dll.
        /// </summary>
        protected virtual string FileName => DotnetHost;

        public void DisplayHyperlink(Uri uri)
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }

        public void SendErrorEmail(string message)
        {
            var mailto = $"mailto:?subject={Uri.EscapeDataString(ErrorEmailSubject)}&body={Uri.EscapeDataString(message)}";
            Process.Start(new ProcessStartInfo(mailto) { UseShellExecute = true });
        }
    }
}
