/*
 * Runs the Burn engine's detect phase as an awaitable task. Execute subscribes to the detect
 * events, starts Engine.Detect and returns a task that completes with the detect status. While
 * detection runs, the handlers write per-package states and related-bundle data into the shared
 * Bundle model. On DetectComplete the handlers unsubscribe and the task resolves.
 */
using AdminUI.Installer.UI.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AdminUI.Installer.UI.Services
{
    public class DetectCommand
    {
        private readonly BootstrapperApplication bootstrapper;
        private readonly Bundle bundle;
        /// <summary>
        /// Task for the detect in progress; each Execute replaces it, and DetectComplete completes
        /// whichever one is current.
        /// </summary>
        private TaskCompletionSource<int> detectTcs;
        public DetectCommand(BootstrapperApplication bootstrapper, Bundle bundle)
        {
            this.bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
        }

        public Task Execute()
        {
            // Handlers are added on every call and removed when the detect completes.
            ObserveEngine();
            // A detect still pending from an earlier call is cancelled, so whoever awaits it gets
            // a cancelled task and not one that can no longer complete.
            if (detectTcs != null)
            {
                detectTcs.TrySetCanceled();
                detectTcs = null;
            }

            // Created before Engine.Detect is called, so the completion handler finds a task to
            // complete.
            detectTcs = new TaskCompletionSource<int>();
            bootstrapper.Engine.Detect();
            return detectTcs.Task;
        }

        private void ObserveEngine()
        {
            bootstrapper.DetectComplete += BootstrapperOnDetectComplete;
            bootstrapper.DetectRelatedBundle += BootstrapperOnDetectRelatedBundle;
            bootstrapper.DetectPackageComplete += BootstrapperOnDetectPackageComplete;
        }

        private void BootstrapperOnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // States for packages the engine reports but bundle.Packages does not contain are
            // ignored.
            var package = bundle.Packages.FirstOrDefault(pkg => pkg.Id == e.PackageId);
            if (package != null)
            {
                PackageState state = e.State;
                package.CurrentState = state;
                bootstrapper.Engine.Log(LogLevel.Debug, $"Package:{e.PackageId} State: {state}");
            }
        }

        private void BootstrapperOnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            // These fields are overwritten on each event, so if several related bundles are
            // reported, the last one wins.
            bundle.ProductCode = e.ProductCode;
            bundle.InstalledVersion = e.Version;
            bundle.RequestedOperation = e.Operation;
            bundle.RelationType = e.RelationType;
            bootstrapper.Engine.Log(LogLevel.Debug, $"Related Bundle Information Supplied");
        }

        private void BootstrapperOnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Unsubscribing here stops this command's handlers from reacting to a later detect.
            bootstrapper.DetectComplete -= BootstrapperOnDetectComplete;
            bootstrapper.DetectRelatedBundle -= BootstrapperOnDetectRelatedBundle;
            bootstrapper.DetectPackageComplete -= BootstrapperOnDetectPackageComplete;
            // The task's result is the status carried by the completion event.
            detectTcs?.SetResult(e.Status);
            bootstrapper.Engine.Log(LogLevel.Debug, "Detect Complete");
        }
    }
}
