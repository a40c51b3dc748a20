using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Uninstall
{
    /// <summary>
    /// Shows the removal's progress; it starts when the view receives this model.
    /// </summary>
    public class UninstallViewModel : StateViewModel, IButtonsInstallCancel
    {
        private readonly IUninstall state;
        private string packageName;
        private int progress;

        public UninstallViewModel(IUninstall state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        /// <summary>
        /// The removal starts here, and each call to Loaded calls ModifyInstall.
        /// </summary>
        public override void Loaded()
        {
            state.ModifyInstall();
        }

        public string PackageName
        {
            get => packageName;
            // SetProperty raises the change notification, so the view updates the name and the
            // progress as they are set.
            set => SetProperty(ref packageName, value);
        }

        public int Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }
    }
}
