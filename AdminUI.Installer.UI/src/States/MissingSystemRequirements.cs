/*
 * Shown when prerequisites are missing. CheckRequirements asks the checker about IIS, .NET Core
 * and .NET Framework and stores each result inverted as a Missing flag for the view model. Back
 * pops this screen, and Exit logs and quits the shell.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.MissingSystemRequirements;
using System;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Derives from State rather than StepState, so it supplies its own Back and leaves Cancel to
    /// State.
    /// </summary>
    public class MissingSystemRequirements : State, IMissingSystemRequirements
    {
        private readonly IPrerequisitesChecker checker;
        private readonly IShellService shellService;
        private MissingSystemRequirementsViewModel viewModel;

        public MissingSystemRequirements(IWizardNavigation wizardNavigation, IPrerequisitesChecker checker, IShellService shellService, IStateFactory stateFactory) : base(wizardNavigation, shellService, stateFactory)
        {
            this.checker = checker ?? throw new ArgumentNullException(nameof(checker));
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new MissingSystemRequirementsViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        /// <summary>
        /// Must run before the flags are read. Until then all three are false, which reads as
        /// nothing missing.
        /// </summary>
        public void CheckRequirements()
        {
            MissingIIS = !checker.HasIIS();
            MissingNetCore = !checker.HasNetCore();
            MissingNetFx = !checker.HasNetFramework();
        }


        public bool MissingNetFx { get; private set; }
        public bool MissingNetCore { get; private set; }
        public bool MissingIIS { get; private set; }

        public override void Back()
        {
            SetPreviousState();
        }

        public override void Exit()
        {
            shellService.Log("[Missing Requirements] Calling ExitExecute");

            shellService.Quit(true);
        }
    }
}
