namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// How the wizard runs: a fresh install, or modifying an existing one.
    /// </summary>
    public interface IWizardFunctions
    {
        bool ModifyMode { get; set; }
    }
}
