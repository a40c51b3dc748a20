/*
 * Event arguments reporting progress for a named package; the integer is passed through unchecked,
 * so its range is up to the sender.
 */
namespace AdminUI.Installer.UI.Models
{
    using System;
    public class ProgressEventArgs : EventArgs
    {
        public string PackageName { get; }

        public int Progress { get; }

        public ProgressEventArgs(string packageName, int progress)
        {
            this.PackageName = packageName;
            this.Progress = progress;
        }
    }
}
