namespace AdminUI.Installer.UI.Views.Buttons
{
    // Markers: the button bar template a step's view model gets (ButtonBarTemplateSelector).

    /// <summary>Install and Cancel buttons.</summary>
    public interface IButtonsInstallCancel
    {
    }
}
