/*
 * Final wizard state after a modify or uninstall. Its only action is Exit, which quits the shell
 * with false, while the cancel and exit paths in the other states pass true.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views;

namespace AdminUI.Installer.UI.Tests.States
{
    public class ModifyComplete : State, IModifyComplete
    {
        private readonly IShellService shellService;
        private AdminUI.Installer.UI.Views.ModifyComplete.ModifyCompleteViewModel viewModel;

        public ModifyComplete(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.viewModel = new AdminUI.Installer.UI.Views.ModifyComplete.ModifyCompleteViewModel(this);
        }

        public override StateViewModel ViewModel
        {
            get { return viewModel; }
        }

        public override void Exit()
        {
            shellService.Quit(false);
        }
    }
}
