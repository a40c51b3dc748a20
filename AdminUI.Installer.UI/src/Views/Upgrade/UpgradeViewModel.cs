using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Upgrade
{
    /// <summary>
    /// Upgrade screen showing the installed and target versions; the existing settings are read
    /// when the view receives this model.
    /// </summary>
    public class UpgradeViewModel : StateViewModel, IButtonsUpgrade
    {
        private readonly IUpgrade state;

        public UpgradeViewModel(IUpgrade state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded()
        {
            state.ReadExistingSettings();
        }

        public string InstalledVersion => state.InstalledVersion;

        public string UpgradeVersion => state.UpgradeVersion;

        public override bool CanExecuteInstall() => true;

        public override bool CanExecuteCancel() => true;
    }
}
