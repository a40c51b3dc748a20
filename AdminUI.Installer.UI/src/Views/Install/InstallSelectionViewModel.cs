/*
 * View model for the install-selection screen: it writes the InstallIdentityServer choice straight
 * through to the IInstallSelection state and keeps the Install and Cancel buttons enabled.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Install
{
    public class InstallSelectionViewModel : StateViewModel, IButtonsInstallCancel
    {
        private readonly IInstallSelection install;

        public InstallSelectionViewModel(IInstallSelection install)
        {
            this.install = install ?? throw new ArgumentNullException(nameof(install));
        }

        public override bool CanExecuteInstall()
        {
            return true;
        }

        public override bool CanExecuteCancel()
        {
            return true;
        }

        public bool InstallIdentityServer
        {
            get => install.InstallIdentityServer;
            set
            {
                install.InstallIdentityServer = value;
                // The value lives in the shared state rather than in a field here, so this setter
                // must raise PropertyChanged itself for the binding to refresh.
                OnPropertyChanged(nameof(InstallIdentityServer));
            }
        }
    }
}
