/*
 * View model for the licence step, step 1. It loads the agreement text into the view's RichTextBox
 * through IFileService, prints it through IPrintService and mirrors the IEula Accepted flag. Next
 * is enabled only while the agreement is accepted, while Back and Cancel always are. The
 * constructor requires all three dependencies.
 */
using System;
using System.Windows.Controls;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Eula
{
    public class EulaViewModel : StateViewModel, IButtonsNextBackCancel, IStepInformation
    {
        readonly IEula eula;
        readonly IPrintService printService;
        readonly IFileService fileService;

        public EulaViewModel(IEula eula, IPrintService printService, IFileService fileService)
        {
            this.eula = eula ?? throw new ArgumentNullException(nameof(eula));
            this.printService = printService ?? throw new ArgumentNullException(nameof(printService));
            this.fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            
            Print = new RelayCommand(OnPrintExecute);
        }

        void OnPrintExecute()
        {
            printService.PrintEula();
        }

        public RelayCommand Print { get; }

        /// <summary>
        /// Called by the view's code-behind with its text box, instead of through the parameterless
        /// Loaded used by the other views.
        /// </summary>
        public void Loaded(RichTextBox richTextBox)
        {
            fileService.LoadEula(richTextBox);
        }
        
        public bool Accepted
        {
            get { return eula.Accepted; }

            set
            {
                eula.Accepted = value;

                // Commands are re-evaluated after the state changes, so Next picks up the new
                // value from CanExecuteNext.
                RaiseEvaluateCommands();
                
                OnPropertyChanged();
            }
        }

        public override bool CanExecuteNext()
        {
            return eula.Accepted;
        }

        public override bool CanExecuteBack()
        {
            return true;
        }

        public override bool CanExecuteCancel()
        {
            return true;
        }

        public int StepNumber
        {
            get
            {
                return 1;
            }
        }
    }
}
