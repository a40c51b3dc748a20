/*
 * Error step that shows the shell's last error message and lets the user mail it through the
 * process runner, go back to the previous state or quit.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Error;

namespace AdminUI.Installer.UI.States
{
    public class Error : State, IError
    {
        private readonly IShellService shellService;
        private readonly IProcessRunner processRunner;
        private ErrorViewModel viewModel;

        public Error(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IProcessRunner processRunner)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            this.processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));

            viewModel = new ErrorViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        public string ErrorMessage => shellService.LastErrorMessage;
        public void SendEmail()
        {
            // A missing message is sent as an empty string rather than null.
            processRunner.SendErrorEmail(shellService.LastErrorMessage ?? string.Empty);
        }

        public override void Back()
        {
            SetPreviousState();
        }

        /// <summary>
        /// Cancel quits the shell with true, whereas Complete's Exit passes false.
        /// </summary>
        public override void Cancel()
        {
            shellService.Quit(true);
        }
    }
}
