namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The last page of an install.
    /// </summary>
    public interface IComplete : IState
    {
        bool LaunchAdminUI { get; set; }

        bool MigrationsSuccessful { get; set; }

        bool InstallingIDSSample { get; }

        string AdminUIUrl { get; }

        string AdminApiSwaggerUrl { get; }

        string IDSSampleUrl { get; }
    }
}
