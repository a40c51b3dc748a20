namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Shows the engine's last error.
    /// </summary>
    public interface IError : IState
    {
        string ErrorMessage { get; }

        void SendEmail();
    }
}
