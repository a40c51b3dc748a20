namespace AdminUI.Installer.UI.Views.Buttons
{
    // Markers: the button bar template a step's view model gets (ButtonBarTemplateSelector).

    /// <summary>Install and Cancel buttons.</summary>
    public interface IButtonsInstallCancel
    {
    }

    /// <summary>Exit and Retry (Back) buttons.</summary>
    public interface IButtonsExitRetry
    {
    }

    /// <summary>Next, Back and Cancel buttons.</summary>
    public interface IButtonsNextBackCancel
    {
    }

    /// <summary>Run migrations and Skip buttons.</summary>
    public interface IButtonsRunSkip
    {
    }

    /// <summary>Exit button.</summary>
    public interface IButtonsExit
    {
    }

    /// <summary>Retry (Back) and Cancel buttons.</summary>
    public interface IButtonsRetryCancel
    {
    }

    /// <summary>Modify and Run migrations buttons.</summary>
    public interface IButtonsModifyMigrations
    {
    }

    /// <summary>Upgrade (Install) and Cancel buttons.</summary>
    public interface IButtonsUpgrade
    {
    }

    /// <summary>Next and Cancel buttons.</summary>
    public interface IButtonsNextCancel
    {
    }
}
