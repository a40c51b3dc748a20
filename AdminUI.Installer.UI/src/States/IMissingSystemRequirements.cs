namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Lists the missing prerequisites.
    /// </summary>
    public interface IMissingSystemRequirements : IState
    {
        void CheckRequirements();

        bool MissingNetFx { get; }

        bool MissingNetCore { get; }

        bool MissingIIS { get; }
    }
}
