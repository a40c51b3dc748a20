namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The licence key step.
    /// </summary>
    public interface ILicenseKey : IState
    {
        string LicenseValue { get; set; }

        bool ValidKey();

        void LicenseKeyData();
    }
}
