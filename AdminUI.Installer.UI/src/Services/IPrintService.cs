namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Prints the licence agreement.
    /// </summary>
    public interface IPrintService
    {
        void PrintEula();
    }
}
