namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The licence agreement step.
    /// </summary>
    public interface IEula : IState
    {
        bool Accepted { get; set; }
    }
}
