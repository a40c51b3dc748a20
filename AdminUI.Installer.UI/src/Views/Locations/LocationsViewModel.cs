/*
 * View model for step 2, choosing the install location. Location reads and writes through to the
 * ILocations state, and the ChoseLocation command opens the file service's picker seeded with the
 * current value. Each new value notifies the view and re-queries the buttons, and Next is enabled
 * only while Location is non-empty.
 */
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;
using System;

namespace AdminUI.Installer.UI.Views.Locations
{
    public class LocationsViewModel : StepStateViewModel, IStepInformation, IButtonsNextBackCancel
    {
        private readonly ILocations locations;
        private readonly IFileService fileService;

        public LocationsViewModel(ILocations locations, IFileService fileService)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            ChoseLocation = new RelayCommand(OnExecuteChoseLocation);
        }

        private void OnExecuteChoseLocation()
        {
            // The result goes through the property setter rather than straight into state, so a
            // picked path also raises PropertyChanged and re-evaluates Next.
            Location = fileService.ChooseFileLocation(Location);
        }

        public RelayCommand ChoseLocation { get; }

        public string Location
        {
            get => locations.Location;
            set
            {
                locations.Location = value;
                OnPropertyChanged(nameof(Location));
                RaiseEvaluateCommands();
            }
        }

        public int StepNumber => 2;

        public override bool CanExecuteNext()
        {
            return !String.IsNullOrEmpty(Location);
        }
    }
}
