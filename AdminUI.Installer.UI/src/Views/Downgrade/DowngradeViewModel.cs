/*
 * Exposes the installed and bundle version strings, read live from IDowngrade for display, and
 * offers only an Exit button, which is always enabled.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using System;

namespace AdminUI.Installer.UI.Views.Downgrade
{
    public class DowngradeViewModel : StateViewModel, IButtonsExit
    {
        private readonly IDowngrade state;
        public DowngradeViewModel(IDowngrade state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public string InstalledVersion => state.InstalledVersion;
        public string BundleVersion => state.BundleVersion;

        public override bool CanExecuteExit() => true;
    }
}
