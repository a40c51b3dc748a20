/*
 * View model for the upgrade screen: Loaded has the ISameSiteUpgrade state read existing settings,
 * the two version strings are read from that state, and Install and Cancel stay enabled.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using System;

namespace AdminUI.Installer.UI.Views.SameSiteUpgrade
{
    public class SameSiteUpgradeViewModel : StateViewModel, IButtonsUpgrade
    {
        private readonly ISameSiteUpgrade state;

        public SameSiteUpgradeViewModel(ISameSiteUpgrade state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded()
        {
            state.ReadExistingSettings();
        }

        /// <summary>
        /// Read from the state on every access; this class raises no change notification for either
        /// version.
        /// </summary>
        public string InstalledVersion => state.InstalledVersion;

        public string UpgradeVersion => state.UpgradeVersion;

        public override bool CanExecuteInstall()
        {
            return true;
        }

        public override bool CanExecuteCancel()
        {
            return true;
        }
    }
}
