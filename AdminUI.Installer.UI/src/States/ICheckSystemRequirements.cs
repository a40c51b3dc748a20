using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Checks the prerequisites before a fresh install.
    /// </summary>
    public interface ICheckSystemRequirements : IState
    {
        Task CheckRequisitesExist();
    }
}
