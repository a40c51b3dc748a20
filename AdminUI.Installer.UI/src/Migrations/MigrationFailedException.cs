namespace AdminUI.Installer.UI.Migrations
{
    using System;

    /// <summary>
    /// Raised when the migration tool fails; the message holds what it printed.
    /// </summary>
    public class MigrationFailedException : Exception
    {
        public MigrationFailedException(string message) : base(message)
        {
        }
    }
}
