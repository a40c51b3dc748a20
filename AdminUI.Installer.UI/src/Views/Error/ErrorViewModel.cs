/*
 * View model for the error screen. It shows the state's error message and offers a SendEmail
 * command that forwards to the IError state. Back and Cancel are always enabled.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Error
{
    public class ErrorViewModel : StateViewModel, IButtonsRetryCancel
    {
        readonly IError state;

        public ErrorViewModel(IError state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));

            SendEmail = new RelayCommand(OnSendEmail);
        }

        /// <summary>
        /// Read from the state on each access; no change notification is raised for it here.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return state.ErrorMessage;
            }
        }

        public IRelayCommand SendEmail { get; private set; }

        void OnSendEmail()
        {
            state.SendEmail();
        }

        public override bool CanExecuteBack()
        {
            return true;
        }

        public override bool CanExecuteCancel()
        {
            return true;
        }
    }
}
