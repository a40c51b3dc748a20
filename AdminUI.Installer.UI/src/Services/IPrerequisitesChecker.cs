namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Tells whether each prerequisite of the installation is present.
    /// </summary>
    public interface IPrerequisitesChecker
    {
        bool HasIIS();

        bool HasNetCore();

        bool HasNetFramework();
    }
}
