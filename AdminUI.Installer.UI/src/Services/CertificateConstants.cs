namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Used to assist in helping to create certificates
    /// </summary>
    public static class CertificateConstants
    {
        // Certificate generation constants/values
        /// <summary>
        /// The friendly name used to query the system certificate store
        /// </summary>
        public static string FriendlyName = "CYDETRA AdminUI Demo Certificate Authority";
    }
}
