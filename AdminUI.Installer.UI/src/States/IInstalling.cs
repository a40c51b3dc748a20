using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Plans and applies the install.
    /// </summary>
    public interface IInstalling : IState
    {
        Task Plan();
    }
}
