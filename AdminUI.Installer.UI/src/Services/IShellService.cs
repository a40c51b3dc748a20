using System;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// The installer's view of the Burn engine: the shared settings, detect, plan and apply, the
    /// log and quitting.
    /// </summary>
    public interface IShellService
    {
        InstallationSettings Settings { get; }

        string LastErrorMessage { get; }

        LaunchAction Action { get; }

        event EventHandler<Models.ProgressEventArgs> ShellProgress;

        event EventHandler BootstrapperErrorOccured;

        Task Detect();

        Task Plan(LaunchAction action);

        Task Apply();

        void Log(string message);

        bool Quit(bool confirmation = true);
    }
}
