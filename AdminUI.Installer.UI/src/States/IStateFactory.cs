namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Hands out the wizard's states.
    /// </summary>
    public interface IStateFactory
    {
        TService GetState<TService>() where TService : class, IState;
    }
}
