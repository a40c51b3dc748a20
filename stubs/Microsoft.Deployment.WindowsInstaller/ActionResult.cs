// Stand-in for Windows Installer's result of a custom action, which the installer reads to go on or
// to stop the install.
namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// What a custom action reports back to the installer.
    /// </summary>
    public enum ActionResult
    {
        /// <summary>The action did its work.</summary>
        Success,

        /// <summary>The action failed; the installer stops and rolls back.</summary>
        Failure,

        /// <summary>The action had nothing to do.</summary>
        NotExecuted,
    }
}
