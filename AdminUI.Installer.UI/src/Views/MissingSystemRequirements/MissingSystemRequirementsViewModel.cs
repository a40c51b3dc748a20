/*
 * View model for the screen that reports missing system prerequisites. Loaded asks the
 * IMissingSystemRequirements state to check them, then raises PropertyChanged for the three flags
 * so bindings read the fresh results. The Exit and Back buttons stay disabled until that check has
 * returned.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.MissingSystemRequirements
{
    public class MissingSystemRequirementsViewModel : StateViewModel, IButtonsExitRetry
    {
        private readonly IMissingSystemRequirements state;
        private bool canExit;
        private bool canBack;

        public MissingSystemRequirementsViewModel(IMissingSystemRequirements state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded()
        {
            state.CheckRequirements();
            OnPropertyChanged(nameof(MissingIIS));
            OnPropertyChanged(nameof(MissingNetFx));
            OnPropertyChanged(nameof(MissingNetCore));
            // Both flags default to false, so Back and Exit stay disabled until CheckRequirements
            // returns; RaiseEvaluateCommands then makes the buttons re-query.
            canBack = true;
            canExit = true;
            RaiseEvaluateCommands();
        }

        public override bool CanExecuteExit()
        {
            return canExit;
        }

        public override bool CanExecuteBack()
        {
            return canBack;
        }

        /// <summary>
        /// Each flag is read from the state on demand, so it is current only after Loaded has run
        /// the check and raised its notification.
        /// </summary>
        public bool MissingIIS => state.MissingIIS;

        public bool MissingNetFx => state.MissingNetFx;

        public bool MissingNetCore => state.MissingNetCore;
    }
}
