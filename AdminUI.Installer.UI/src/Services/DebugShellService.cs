/*
 * Stands in for the real shell so the installer UI can run without the bootstrapper engine.
 * Detection and planning finish at once. Applying only waits a few seconds while reporting two
 * fixed progress steps. Quitting closes the main window, optionally after asking the user.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using AdminUI.Installer.UI.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SimpleInjector;

namespace AdminUI.Installer.UI.Services
{
    /// <summary>
    /// Debug Shell Service for testing a Debug Bundle without invoking the Burner.
    /// </summary>
    public class DebugShellService : ShellService
    {

        /// <inheritdoc />
        public DebugShellService(BootstrapperApplication bootstrapper, Bundle bundle)
            : base(bootstrapper, bundle)
        {
            // The bundle is marked as a fresh install, matching the fixed Install action below.
            bundle.RequestedOperation = RelatedOperation.Install;
        }

        /// <inheritdoc/>
        public override LaunchAction Action => LaunchAction.Install;

        /// <inheritdoc/>
        public override Task Detect()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task Plan(LaunchAction action)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override async Task Apply()
        {
            // Apply takes about four seconds in total and reports 75% and then 90% for two named
            // packages; it reports no further progress itself.
            await Task.Delay(TimeSpan.FromSeconds(2));
            this.RaiseProgress("Testing Package", 75);
            await Task.Delay(TimeSpan.FromSeconds(1));
            this.RaiseProgress("Another Testing Package", 90);
            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        /// <inheritdoc/>
        public override void Log(string message)
        {
        }

        /// <inheritdoc/>
        public override bool Quit(bool confirmation = true)
        {
            // Once closing has been set, later calls return true at once without asking again.
            if (this.closing)
            {
                return this.closing;
            }

            // Log is overridden to do nothing here, so this call writes nothing.
            this.Log($"Quit via Shell");
            if (confirmation)
            {
                // Answering No leaves closing false, so the method returns false and the installer
                // keeps running.
                if (MessageBox.Show("Would you like to stop the installer?", "Exit Installer", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    this.closing = true;
                    try
                    {
                        // close any opened views
                        Application.Current.MainWindow.Close();
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Without confirmation the window is closed directly; any exception from Close is
                // swallowed, so the result is still true.
                this.closing = true;
                try
                {
                    // close any opened views
                    Application.Current.MainWindow.Close();
                }
                catch
                {
                }
            }

            return this.closing;
        }
    }
}
