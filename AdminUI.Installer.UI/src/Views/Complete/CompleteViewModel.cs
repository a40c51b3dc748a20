/*
 * View model for the final screen, step 11. It passes through read-only results held by the
 * IComplete state: the URLs, whether the IDS sample was installed and whether migrations
 * succeeded. LaunchAdminUI is the only value written back into that state. Exit is always enabled,
 * and InModifyMode is a plain auto-property with no logic here.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Complete
{
    public class CompleteViewModel : StepStateViewModel, IStepInformation, IButtonsExit, IModifyViewModel
    {
        readonly IComplete state;

        public CompleteViewModel(IComplete state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public int StepNumber
        {
            get
            {
                return 11;
            }
        }

        public bool LaunchAdminUI 
        {
            get { return state.LaunchAdminUI; }
            // Writes through to the state before raising the change, so bindings that re-read the
            // getter see the new value.
            set 
            {
                state.LaunchAdminUI = value;
                OnPropertyChanged();
            }
        }

        public bool InstalledSampleIDS { get { return state.InstallingIDSSample; } }

        public string AdminUI { get { return state.AdminUIUrl; } }
        public string AdminApiSwaggerUrl { get { return state.AdminApiSwaggerUrl; } }
        public string IDSSampleUrl { get { return state.IDSSampleUrl; } }

        public bool MigrationsSuccessful { get { return state.MigrationsSuccessful; } }

        public override bool CanExecuteExit()
        {
            return true;
        }

        public bool InModifyMode
        {
            get; set;
        }
    }
}
