namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Upgrades an install of version 6.3 or later.
    /// </summary>
    public interface IUpgrade : IState
    {
        void ReadExistingSettings();

        string InstalledVersion { get; }

        string UpgradeVersion { get; }
    }
}
