using AdminUI.Installer.UI.Views;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// One step of the wizard: its view model and the actions its buttons call.
    /// </summary>
    public interface IState
    {
        StateViewModel ViewModel { get; }

        void Cancel();

        void Exit();

        void Install();

        void Next();

        void Back();

        void RunMigrations();

        void SkipMigrations();

        void Modify();

        void Upgrade();
    }
}
