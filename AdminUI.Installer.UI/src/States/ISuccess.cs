namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Chooses the migrations to run after the install.
    /// </summary>
    public interface ISuccess : IState
    {
        /// <summary>
        /// Every flag and connection string is read-write, so the step's view can change them.
        /// </summary>
        bool InsertIdentityMigrationHistory { get; set; }

        bool InsertIdentityServerMigrationHistory { get; set; }

        bool AdminUI { get; set; }

        bool Identity { get; set; }

        bool IdentityServer { get; set; }

        bool Auditing { get; set; }

        string IdentityConnectionString { get; set; }

        string IdentityServerConnectionString { get; set; }

        string AuditingConnectionString { get; set; }
    }
}
