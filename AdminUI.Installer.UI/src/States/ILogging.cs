namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The logging step.
    /// </summary>
    public interface ILogging : IState
    {
        string LogLocation { get; set; }

        bool LogsEnabled { get; set; }

        bool Valid();
    }
}
