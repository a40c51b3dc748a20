using System.Windows.Input;

namespace AdminUI.Installer.UI.Views
{
    /// <summary>
    /// A command whose owner says when its CanExecute may have changed.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
