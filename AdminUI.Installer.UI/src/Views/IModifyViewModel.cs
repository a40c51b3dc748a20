namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// A view model that shows differently when an existing install is being modified.
    /// </summary>
    public interface IModifyViewModel
    {
        bool InModifyMode { get; set; }
    }
}
