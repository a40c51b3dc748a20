/*
 * Base class for the linear wizard steps: Back pops to the previous screen and Cancel quits the
 * shell with true. The subclasses shown add Next and their own view model.
 */
using AdminUI.Installer.UI.Services;
using System;

namespace AdminUI.Installer.UI.States
{
    public abstract class StepState : State
    {
        private readonly IShellService shellService;

        protected StepState(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
        }

        public override void Back()
        {
            SetPreviousState();
        }

        public override void Cancel()
        {
            shellService.Quit(true);
        }
    }
}
