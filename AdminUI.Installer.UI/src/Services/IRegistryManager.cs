namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Reads the values an earlier install left in the registry.
    /// </summary>
    public interface IRegistryManager
    {
        string ReadAdminUIProgramLocation();

        string ReadAdminUISiteName();

        string ReadAdminApiSiteName();
    }
}
