namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Moves the wizard to another step.
    /// </summary>
    public interface IWizardNavigation
    {
        void NextState(IState state);

        void PreviousState();
    }
}
