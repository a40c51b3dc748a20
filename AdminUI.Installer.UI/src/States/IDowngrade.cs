namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Refuses to install an older version over a newer one.
    /// </summary>
    public interface IDowngrade : IState
    {
        string InstalledVersion { get; }

        string BundleVersion { get; }
    }
}
