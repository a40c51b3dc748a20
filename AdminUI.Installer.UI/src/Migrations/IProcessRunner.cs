namespace AdminUI.Installer.UI.Migrations
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Starts outside programs: the migration tool, the browser and the mail client.
    /// </summary>
    public interface IProcessRunner
    {
        /// <summary>
        /// Runs the migration tool with the given arguments in the given folder and returns what
        /// it printed; throws <see cref="MigrationFailedException"/> when it fails.
        /// </summary>
        Task<string> Run(string[] args, string directory);

        void DisplayHyperlink(Uri uri);

        void SendErrorEmail(string message);
    }
}
