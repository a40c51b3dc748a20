namespace AdminUI.Installer.UI.Views.Buttons
{
    // Markers: the button bar template a step's view model gets (ButtonBarTemplateSelector).

    /// <summary>Run migrations and Skip buttons.</summary>
    public interface IButtonsRunSkip
    {
    }
}
