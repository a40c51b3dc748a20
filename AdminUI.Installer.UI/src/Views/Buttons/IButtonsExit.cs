namespace AdminUI.Installer.UI.Views.Buttons
{
    // Markers: the button bar template a step's view model gets (ButtonBarTemplateSelector).

    /// <summary>Exit button.</summary>
    public interface IButtonsExit
    {
    }
}
