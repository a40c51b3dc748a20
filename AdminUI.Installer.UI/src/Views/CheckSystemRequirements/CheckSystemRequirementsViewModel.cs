/*
 * View model for the requirements-check screen that implements IButtonsInstallCancel and wraps a
 * required ICheckSystemRequirements state. When the view reports that it has loaded, it asks that
 * state to check that the prerequisites exist.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.CheckSystemRequirements
{
    public class CheckSystemRequirementsViewModel : StateViewModel, IButtonsInstallCancel
    {
        readonly ICheckSystemRequirements state;

        public CheckSystemRequirementsViewModel(ICheckSystemRequirements state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded() 
        {
            state.CheckRequisitesExist();
        }
    }
}
