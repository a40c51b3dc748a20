/*
 * View model that exposes only the Exit button, which CanExecuteExit always enables; it holds no
 * state of its own.
 */
using AdminUI.Installer.UI.Tests.States;
using AdminUI.Installer.UI.Views.Buttons;


namespace AdminUI.Installer.UI.Views.ModifyComplete
{
    public class ModifyCompleteViewModel : StateViewModel, IButtonsExit
    {
        public ModifyCompleteViewModel(IModifyComplete state)
        {
        }

        public override bool CanExecuteExit() => true;
    }
}
