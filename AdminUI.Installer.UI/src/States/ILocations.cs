namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The install folder step.
    /// </summary>
    public interface ILocations : IState
    {
        string Location { get; set; }
    }
}
