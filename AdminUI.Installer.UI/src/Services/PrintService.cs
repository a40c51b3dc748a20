/*
 * Prints the EULA by loading it into an off-screen RichTextBox and printing that document after
 * the user confirms the print dialog. Cancelling the dialog prints nothing.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace AdminUI.Installer.UI.Services
{
    public class PrintService : IPrintService
    {
        private readonly IFileService fileService;

        public PrintService(IFileService fileService)
        {
            this.fileService = fileService ?? throw new System.ArgumentNullException(nameof(fileService));
        }

        public void PrintEula()
        {
            RichTextBox rtb = new RichTextBox();
            fileService.LoadEula(rtb);
            PrintDialog pDialog = new PrintDialog();
            if (pDialog.ShowDialog() == true)
                pDialog.PrintDocument(((System.Windows.Documents.IDocumentPaginatorSource)rtb.Document).DocumentPaginator, "Printing Eula");
        }
    }
}
