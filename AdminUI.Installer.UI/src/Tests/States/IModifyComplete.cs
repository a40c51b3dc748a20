using AdminUI.Installer.UI.States;

namespace AdminUI.Installer.UI.Tests.States
{
    /// <summary>
    /// The last page after a modify or uninstall.
    /// </summary>
    public interface IModifyComplete : IState
    {
    }
}
