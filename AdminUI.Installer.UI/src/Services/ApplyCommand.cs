using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SimpleInjector;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Abstracts away running the Apply phase.
    /// </summary>
    public class ApplyCommand
    {
        private readonly BootstrapperApplication bootstrapper;
        private readonly Bundle bundle;
        private Action<string, int> progressObserver;
        private TaskCompletionSource<int>? applyTcs;
        private int currentProgress;
        private string currentPackage = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyCommand"/> class.
        /// </summary>
        /// <param name="bootstrapper">app bootstrapper</param>
        /// <param name="bundle">application bundle</param>
        public ApplyCommand(BootstrapperApplication bootstrapper, Bundle bundle)
        {
            this.bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="progressObserver">progress observer which will take the current package and the progress percentage.</param>
        /// <returns>task.</returns>
        public Task Execute(Action<string, int> progressObserver)
        {
            // The observer is assigned before the handlers are attached, because the engine may
            // report progress at once.
            this.progressObserver = progressObserver;
            // Handlers are attached on each call and detached when the apply completes.
            this.bootstrapper.Progress += this.BootstrapperOnProgress;
            this.bootstrapper.ExecuteFilesInUse += this.BootstrapperOnExecuteFilesInUse;
            this.bootstrapper.ApplyComplete += this.BootstrapperOnApplyComplete;
            this.bootstrapper.ExecutePackageBegin += this.BootstrapperOnExecutePackageBegin;
            this.bootstrapper.ExecutePackageComplete += this.BootstrapperOnExecutePackageComplete;
            // A pending earlier run is cancelled so that its awaiter does not hang once the new
            // task source replaces it.
            if (this.applyTcs != null)
            {
                this.applyTcs.TrySetCanceled();
                this.applyTcs = null;
            }

            this.applyTcs = new TaskCompletionSource<int>();
            this.bootstrapper.Engine.Apply(IntPtr.Zero);

            // wait for the result to be returned.
            return this.applyTcs.Task;
        }

        private void BootstrapperOnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            this.currentPackage = string.Empty;
            this.RaiseProgress();
        }

        private void BootstrapperOnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            this.bootstrapper.Engine.Log(LogLevel.Verbose, $"[{nameof(BootstrapperApplication.ExecutePackageBegin)}] Calling {nameof(BootstrapperApplication.ExecutePackageBegin)}");
            // A package id not found in the bundle is reported with an empty name.
            var current = this.bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            this.currentPackage = current == null ? string.Empty : current.DisplayName;
            this.RaiseProgress();
        }

        /// <summary>
        /// The engine's status code becomes the task result; a failed apply completes the task
        /// normally rather than faulting it.
        /// </summary>
        private void BootstrapperOnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.bootstrapper.Progress -= this.BootstrapperOnProgress;
            this.bootstrapper.ExecuteFilesInUse -= this.BootstrapperOnExecuteFilesInUse;
            this.bootstrapper.ApplyComplete -= this.BootstrapperOnApplyComplete;
            this.bootstrapper.ExecutePackageBegin -= this.BootstrapperOnExecutePackageBegin;
            this.bootstrapper.ExecutePackageComplete -= this.BootstrapperOnExecutePackageComplete;
            this.applyTcs?.SetResult(e.Status);
        }

        private void BootstrapperOnExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            this.bootstrapper.Engine.Log(LogLevel.Verbose, $"[{nameof(BootstrapperApplication.ExecuteFilesInUse)}] Calling {nameof(BootstrapperApplication.ExecuteFilesInUse)}");
            // The header ends its own line, so each " - file" entry starts a line of its own.
            var sb = new StringBuilder("The following files are currently in use. Please close the applications that are using them.").AppendLine();
            foreach (var file in e.Files)
            {
                sb.AppendLine($" - {file}");
            }

            // Any answer other than OK, including closing the dialog, cancels the engine step.
            if (MessageBox.Show(sb.ToString(), "Files In Use", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
            {
                e.Result = Result.Cancel;
            }
        }

        private void BootstrapperOnProgress(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ProgressEventArgs e)
        {
            this.currentProgress = e.OverallPercentage;
            this.RaiseProgress();
        }

        /// <summary>
        /// Each report carries the latest package name together with the last overall percentage.
        /// </summary>
        private void RaiseProgress() => this.progressObserver(this.currentPackage, this.currentProgress);
    }
}
