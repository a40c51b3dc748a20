namespace AdminUI.Installer.UI.Views.Header
{
    /// <summary>
    /// A numbered step of the fresh-install wizard; it gets the steps header.
    /// </summary>
    public interface IStepInformation
    {
        int StepNumber { get; }
    }
}
