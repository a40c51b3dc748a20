namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Upgrades an install older than 6.3 onto one site.
    /// </summary>
    public interface ISameSiteUpgrade : IState
    {
        void ReadExistingSettings();

        string InstalledVersion { get; }

        string UpgradeVersion { get; }
    }
}
