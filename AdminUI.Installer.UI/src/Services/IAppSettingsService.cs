namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Builds the UI appsettings JSON from the installation settings.
    /// </summary>
    public interface IAppSettingsService
    {
        void AssignFreshInstallStateSettingsToAppSettingsJson();

        void AssignSettingsToAppSettingsJson(string existingJSON);
    }
}
