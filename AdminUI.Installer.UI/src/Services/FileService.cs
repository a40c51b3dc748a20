/*
 * Handles file work for the installer: loading the embedded EULA into a rich text box, checking
 * whether a file exists and letting the user pick a folder.
 */
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AdminUI.Installer.UI.Services
{
    public class FileService : IFileService
    {
        public void LoadEula(RichTextBox textBox)
        {
             Assembly assembly = GetType().Assembly;
             using (Stream stream = assembly.GetManifestResourceStream("AdminUI.Installer.UI.Assets.IxvaTec_EULA_AdminUI.rtf"))
             {
                 // The range spans the whole document, so Load replaces any content the box
                 // already had.
                 TextRange textRange = new TextRange(textBox.Document.ContentStart, textBox.Document.ContentEnd);
                 textRange.Load(stream, DataFormats.Rtf);
             }
        }

        /// <summary>
        /// File.Exists returns false for directories and for null or empty paths.
        /// </summary>
        public bool FileLocationExists(string fileLocation)
        {
            return File.Exists(fileLocation);
        }

        /// <summary>
        /// Returns the folder chosen in a WinForms FolderBrowserDialog when the user confirms with
        /// OK; otherwise returns startLocation unchanged.
        /// </summary>
        public string ChooseFileLocation(string startLocation)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return folderBrowserDialog.SelectedPath;
                }
            }
            return startLocation;
        }
    }
    
}
