using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Removes the chosen packages.
    /// </summary>
    public interface IUninstall : IState
    {
        string[] UninstallList { get; set; }

        Task ModifyInstall();
    }
}
