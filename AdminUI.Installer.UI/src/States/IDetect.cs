using System.Threading.Tasks;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Detects the installed bundle and routes to the matching step.
    /// </summary>
    public interface IDetect : IState
    {
        Task StartDetect();
    }
}
