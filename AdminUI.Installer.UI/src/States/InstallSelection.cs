/*
 * Handles the first wizard choice: whether to install the sample IdentityServer. The choice is
 * stored in the shared shell settings, where Installing later reads it to pick the packages and
 * the next screen. Install then hands off to the IEula state.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Install;
using System;

namespace AdminUI.Installer.UI.States
{
    public class InstallSelection : State, IInstallSelection
    {
        private readonly IShellService shellService;
        private InstallSelectionViewModel viewModel;

        public InstallSelection(IWizardNavigation wizardNavigation, IStateFactory stateFactory, IShellService shellService) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new InstallSelectionViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        /// <summary>
        /// Maps to Settings.InstallSample rather than a field, so the choice outlives this state
        /// object and other states can read it.
        /// </summary>
        public bool InstallIdentityServer
        {
            get => shellService.Settings.InstallSample;
            set => shellService.Settings.InstallSample = value;
        }

        public override void Install()
        {
            this.SetNextState<IEula>();
        }

        public override void Cancel()
        {
            shellService.Quit(true);
        }
    }
}
