namespace AdminUI.Installer.UI.Migrations
{
    /// <summary>
    /// Where an <see cref="ObservableAction"/> stands.
    /// </summary>
    public enum ActionState
    {
        NotStarted,
        Running,
        Complete,
        Failed
    }
}
