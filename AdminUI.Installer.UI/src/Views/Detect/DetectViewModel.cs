/*
 * View model for the detection screen. When its view reports that it has loaded, it starts
 * detection on the required IDetect state.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Detect
{
    public class DetectViewModel : StateViewModel, IButtonsInstallCancel
    {
        readonly IDetect state;

        public DetectViewModel(IDetect state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded()
        {
            state.StartDetect();
        }
    }
}
