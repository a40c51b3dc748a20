/*
 * Collects the log settings, stored in the shared AdminUI settings, and moves on to IInstalling
 * once Valid holds. That makes it the last screen before the install runs.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Logging;
using System;

namespace AdminUI.Installer.UI.States
{
    public class Logging : StepState, ILogging
    {
        private readonly IShellService shellService;
        private LoggingViewModel viewModel;

        public Logging(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IFileService fileService) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new LoggingViewModel(this, fileService);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public string LogLocation
        {
            get => shellService.Settings.AdminUiSettings.LogLocation;
            set => shellService.Settings.AdminUiSettings.LogLocation = value;
        }

        public bool LogsEnabled
        {
            get => shellService.Settings.AdminUiSettings.LogsEnabled;
            set => shellService.Settings.AdminUiSettings.LogsEnabled = value;
        }

        public bool Valid()
        {
            // A log folder is required only when logging is on. LogsEnabled false with a null
            // LogLocation is valid; LogsEnabled true with "" is not.
            return !LogsEnabled || !string.IsNullOrEmpty(LogLocation);
        }

        public override void Next()
        {
            // When validation fails, the wizard stays on this step and this class shows no
            // message.
            if (Valid())
            {
                this.SetNextState<IInstalling>();
            }
        }
    }
}
