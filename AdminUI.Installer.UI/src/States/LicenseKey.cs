/*
 * Collects the license key into the shared AdminUI settings. The user can move on to IConfig only
 * when the license validator accepts the key.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.LicenseKey;
using System;

namespace AdminUI.Installer.UI.States
{
    public class LicenseKey : StepState, ILicenseKey
    {
        private readonly IShellService shellService;
        private readonly ILicenseValidation licenseValidation;
        private LicenseKeyViewModel viewModel;

        public LicenseKey(IWizardNavigation wizardNavigation, IShellService shellService, ILicenseValidation licenseValidation, IStateFactory stateFactory) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.licenseValidation = licenseValidation ?? throw new ArgumentNullException(nameof(licenseValidation));


            viewModel = new LicenseKeyViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public string LicenseValue
        {
            get => shellService.Settings.AdminUiSettings.LicenseKey;
            set => shellService.Settings.AdminUiSettings.LicenseKey = value;
        }

        /// <summary>
        /// Validates the value currently held in settings, so whatever the view last wrote is what
        /// gets checked.
        /// </summary>
        public bool ValidKey()
        {
            return licenseValidation.Validate(LicenseValue);
        }

        public void LicenseKeyData()
        {
            licenseValidation.GetLicenseData(LicenseValue);
        }

        public override void Next()
        {
            // An invalid key leaves the wizard on this step: no state is pushed and nothing is
            // reported from here.
            if (ValidKey())
            {
                this.SetNextState<IConfig>();
            }
        }
    }
}
