/*
 * View model for step 8, the logging settings. LogLocation and LogsEnabled read and write through
 * to the ILogging state, and the ChangeLocation command lets the user pick a log location with the
 * file service. After either setting changes, the view is notified and the buttons re-query, so
 * Next follows logging.Valid() for the current pair of values.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;

namespace AdminUI.Installer.UI.Views.Logging
{
    public class LoggingViewModel : StepStateViewModel, IButtonsNextBackCancel, IStepInformation
    {
        private readonly ILogging logging;
        private readonly IFileService fileService;

        public LoggingViewModel(ILogging logging, IFileService fileService) 
        {
            this.logging = logging ?? throw new ArgumentNullException(nameof(logging));
            this.fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            ChangeLocation = new RelayCommand(LocationSelection);
        }

        private void LocationSelection()
        {
            // The picker is seeded with the stored location, and its result is assigned through
            // the setter so the notification and button re-check run.
            LogLocation = fileService.ChooseFileLocation(logging.LogLocation);
        }

        public string LogLocation
        {
            get { return logging.LogLocation; }
            set
            {
                logging.LogLocation = value;
                OnPropertyChanged(nameof(LogLocation));
                RaiseEvaluateCommands();
            }
        }

        public bool LogsEnabled
        {
            get { return logging.LogsEnabled; }
            set {
                logging.LogsEnabled = value;
                OnPropertyChanged(nameof(LogsEnabled));
                // Toggling logging re-queries the buttons just like a location change, because the
                // decision for Next is left entirely to logging.Valid().
                RaiseEvaluateCommands();
            }
        }

        public override bool CanExecuteNext()
        {
            return logging.Valid();
        }

        public RelayCommand ChangeLocation { get; }

        public int StepNumber => 8;
    }
}
