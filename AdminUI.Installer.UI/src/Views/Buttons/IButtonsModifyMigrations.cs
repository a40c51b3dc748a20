namespace AdminUI.Installer.UI.Views.Buttons
{
    // Markers: the button bar template a step's view model gets (ButtonBarTemplateSelector).

    /// <summary>Modify and Run migrations buttons.</summary>
    public interface IButtonsModifyMigrations
    {
    }
}
