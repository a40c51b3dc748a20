/*
 * View model for the IIS setup step, step 5, which exposes the state's UiUrl, UIWebsiteName and
 * AuthorityUrl as WebsiteUrl, WebsiteName and AuthorityUrl. Each setter writes to the state,
 * raises its change and re-evaluates commands, so Next follows the state's Valid result as the
 * user types.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.IISSetup
{
    public class IISSetupViewModel : StepStateViewModel, IButtonsNextBackCancel, IStepInformation
    {
        readonly IIISSetup state;

        public IISSetupViewModel(IIISSetup state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public string WebsiteUrl
        {
            get { return state.UiUrl; }

            set
            {
                state.UiUrl = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public string WebsiteName
        {
            get { return state.UIWebsiteName; }

            set
            {
                state.UIWebsiteName = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public string AuthorityUrl
        {
            get { return state.AuthorityUrl; }

            set
            {
                state.AuthorityUrl = value;
                OnPropertyChanged();
                RaiseEvaluateCommands();
            }
        }

        public int StepNumber
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Next is enabled only when the state judges all entries valid.
        /// </summary>
        public override bool CanExecuteNext()
        {
            return state.Valid();
        }
    }
}
