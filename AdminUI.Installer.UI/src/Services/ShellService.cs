/*
 * Front for the Burn engine used by the installer UI. It owns the shared InstallationSettings and
 * Bundle model, logs through the engine, and runs detect, plan and apply by creating a new command
 * for each call and awaiting it. Engine errors are logged, kept in LastErrorMessage and announced
 * through BootstrapperErrorOccured; apply progress is relayed through ShellProgress. Quit asks for
 * confirmation unless told not to, then ends the engine with ERROR_INSTALL_USEREXIT.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using AdminUI.Installer.UI.Models;

namespace AdminUI.Installer.UI.Services
{
    public class ShellService : IShellService
    {
        /// <summary>
        /// Windows error code for an installation cancelled by the user; it is passed to
        /// Engine.Quit.
        /// </summary>
        private const int ERROR_INSTALL_USEREXIT = 1602;

        private readonly BootstrapperApplication bootstrapper;
        protected readonly Bundle bundle;

        /// <summary>
        /// Set once the engine has been told to quit; later Quit calls then return true without
        /// asking again.
        /// </summary>
        protected bool closing;
        public InstallationSettings Settings { get; }
        public string LastErrorMessage { get; protected set; }
        public virtual LaunchAction Action => bootstrapper.Command.Action;
        public event EventHandler<Models.ProgressEventArgs> ShellProgress;
        public event EventHandler BootstrapperErrorOccured;

        public ShellService(BootstrapperApplication bootstrapper, Bundle bundle)
        {
            this.bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            Settings = new InstallationSettings();
            // Subscribed for the lifetime of the service; this class does not remove the handler.
            this.bootstrapper.Error += BootstrapperOnError;
        }

        private void BootstrapperOnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // Logged as "PackageId:ErrorCode:Message" before the message is stored and the event
            // raised.
            bootstrapper.Engine.Log(LogLevel.Error, $"{e.PackageId}:{e.ErrorCode}:{e.ErrorMessage}");
            LastErrorMessage = e.ErrorMessage;
            RaiseBootstrapError();
        }

        protected void RaiseBootstrapError()
        {
            BootstrapperErrorOccured?.Invoke(this, EventArgs.Empty);
        }

        public virtual async Task Detect()
        {
            // Read before detection, so the bundle holds the bundled version alongside any
            // installed version that DetectRelatedBundle reports.
            bundle.BundledVersion = bootstrapper.Engine.VersionVariables["WixBundleVersion"];
            var cmd = new DetectCommand(bootstrapper, bundle);
            await cmd.Execute();
        }

        public virtual async Task Plan(LaunchAction action)
        {
            // Each call builds a new command, whose subscriptions end when its plan completes.
            var cmd = new PlanCommand(bootstrapper, Settings, bundle);
            await cmd.Execute(action);
        }

        public virtual async Task Apply()
        {
            var cmd = new ApplyCommand(bootstrapper, bundle);
            // Each progress callback from the apply command is re-raised as ShellProgress.
            await cmd.Execute((package, progress) => { RaiseProgress(package, progress); });
        }

        protected void RaiseProgress(string package, int progress)
        {
            ShellProgress?.Invoke(this, new Models.ProgressEventArgs(package, progress));
        }

        public virtual void Log(string message)
        {
            bootstrapper.Engine.Log(LogLevel.Standard, message);
        }

        public virtual bool Quit(bool confirmation = true)
        {
            if (closing) return closing;
            Log("Quit via Shell");
            if (confirmation)
            {
                // Answering No leaves closing false, so the method returns false and the engine
                // keeps running.
                if (MessageBox.Show("Would you like to stop the installer?", "Exit Installer", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    closing = true;
                    bootstrapper.Engine.Quit(ERROR_INSTALL_USEREXIT);
                }
            }
            else
            {
                closing = true;
                bootstrapper.Engine.Quit(ERROR_INSTALL_USEREXIT);
            }
            return closing;
        }
    }
}
