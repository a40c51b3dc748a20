using System.Windows.Controls;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Loads the licence agreement and lets the user pick folders.
    /// </summary>
    public interface IFileService
    {
        void LoadEula(RichTextBox textBox);

        bool FileLocationExists(string fileLocation);

        string ChooseFileLocation(string startLocation);
    }
}
