namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Chooses whether the sample IdentityServer is installed.
    /// </summary>
    public interface IInstallSelection : IState
    {
        bool InstallIdentityServer { get; set; }
    }
}
