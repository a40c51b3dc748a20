/*
 * Collects the install folder, kept in Settings.InstallLocation, and advances to ILicenseKey once
 * a location is set. The file service is passed straight to the view model.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views.Locations;
using System;
using System.Windows;

namespace AdminUI.Installer.UI.States
{
    public class Locations : StepState, ILocations
    {
        private readonly IShellService shellService;
        private LocationsViewModel viewModel;

        public Locations(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IFileService fileService) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new LocationsViewModel(this, fileService);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public string Location
        {
            get => shellService.Settings.InstallLocation;
            set => shellService.Settings.InstallLocation = value;
        }

        public override void Next()
        {
            // Only a null or empty value blocks the step. A whitespace value such as " " passes,
            // and the path is not otherwise checked here.
            if (!string.IsNullOrEmpty(shellService.Settings.InstallLocation))
            {
                this.SetNextState<ILicenseKey>();
            }
        }
    }
}
