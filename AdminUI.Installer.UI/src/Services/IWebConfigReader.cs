using AdminUI.Installer.UI.Models;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Reads an existing installation's configuration files into the installation settings.
    /// </summary>
    public interface IWebConfigReader
    {
        void ReadValuesIntoSettings(string fileLocation, InstallationSettings settings);
    }
}
