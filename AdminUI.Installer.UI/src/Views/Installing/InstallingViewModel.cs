/*
 * View model for the installing step, step 9. On load it calls Plan on the IInstalling state. It
 * shows the progress number and the current package name, both stored in local fields and updated
 * through SetProperty.
 */
using System;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Header;
using AdminUI.Installer.UI.Views.Buttons;

namespace AdminUI.Installer.UI.Views.Installing
{
    public class InstallingViewModel : StepStateViewModel, IButtonsInstallCancel, IStepInformation
    {
        readonly IInstalling state;
        string packageName;
        int progress;

        public InstallingViewModel(IInstalling state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public override void Loaded() 
        {
            state.Plan();
        }

        public int StepNumber
        {
            get
            {
                return 9;
            }
        }

        public string PackageName
        {
            get { return packageName; }
            set { SetProperty(ref packageName, value); }
        }

        public int Progress 
        { 
            get { return progress; }
            set { SetProperty(ref progress, value); }
        }

        /// <summary>
        /// Sets Progress before PackageName, and each assignment goes through its property so bound
        /// controls update.
        /// </summary>
        public void UpdateProgress(int updateProgress, string updatePackageName)
        {
            Progress = updateProgress;
            PackageName = updatePackageName;
        }
    }
}
