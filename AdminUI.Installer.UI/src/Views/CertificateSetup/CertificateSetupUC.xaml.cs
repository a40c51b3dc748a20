/*
 * WPF control and view model for the certificate step. The control calls Loaded on its view model
 * each time its DataContext becomes a StateViewModel. The view model maps the numbered option to
 * an installation type string on the state and accepts a certificate store only while option 2 is
 * active. It chooses the continue wording by whether the bundle is a major upgrade.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using AdminUI.Installer.UI.Views.Header;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AdminUI.Installer.UI.Views.CertificateSetup
{
    /// <summary>
    /// Interaction logic for CertificateSetupUC.xaml
    /// </summary>
    public partial class CertificateSetupUC : UserControl
    {
        public CertificateSetupUC()
        {
            InitializeComponent();
            // DataContextChanged fires on each change, so every new view model assigned here gets
            // its own Loaded call.
            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is StateViewModel viewModel)
            {
                viewModel.Loaded();
            }
        }
    }

    public class CertificateSetupViewModel : StepStateViewModel, IButtonsNextBackCancel, IStepInformation
    {
        /// <summary>
        /// Stays at its default until a store is accepted while selection is allowed.
        /// </summary>
        private Models.CertStore selectedCertStore = default;
        public string SelectedCertName
        {
            get { return selectedCertName; }
            set { selectedCertName = value; OnPropertyChanged(nameof(SelectedCertName)); }
        }
        /// <summary>
        /// Display text shown until SelectCertificate writes the name returned by the service.
        /// </summary>
        private string selectedCertName = "None Selected";

        /// <summary>
        /// Starts at 1, which the setter maps to "None"; the state's type is written only once the
        /// setter runs.
        /// </summary>
        private int certificateOption = 1;

        private readonly ICertificateSetup state;

        public CertificateSetupViewModel(ICertificateSetup state)
        {
            this.state = state ?? throw new ArgumentNullException();
        }

        public override void Loaded()
        {
            base.Loaded();
            // The returned list is discarded here; the CertStores getter loads the stores again on
            // each read.
            state.LoadCertificateStores();
        }

        public int CertificateOption
        {
            get
            {
                return certificateOption;
            }
            set
            {
                certificateOption = value;
                // Option 2 maps to "CertificateSelected" and option 3 to "CertificateGenerated";
                // every other value, such as 1 or 0, maps to "None".
                switch (value)
                {
                    case 2:
                        state.CertificateInstallationType = "CertificateSelected";
                        break;
                    case 3:
                        state.CertificateInstallationType = "CertificateGenerated";
                        break;
                    default:
                        state.CertificateInstallationType = "None";
                        break;
                }
                OnPropertyChanged(nameof(CertificateOption));
            }
        }

        public bool AllowSelection { get { return CertificateOption == 2; } }

        private void SelectCertificate()
        {
            state.SelectCertificate(selectedCertStore);
            return;
        }

        /// <summary>
        /// Next is always enabled, even when option 2 is active and no certificate has been chosen.
        /// </summary>
        public override bool CanExecuteNext()
        {
            return true;
        }
        public string ContinueTitleText
        {
            get
            {
                return !state.BundleIsUpgrade ? "Continue Without Https" : "I Have Already Configured Https";
            }
        }

        public string ContinueSubText
        {
            get
            {
                return !state.BundleIsUpgrade
                    ? "Select this option if you would rather configure HTTPS after the installation has finished."
                    : "Select this option if you have already configured HTTPS or would rather configure it after the installation";
            }
        }

        public int StepNumber => 6;

        public System.Collections.Generic.List<AdminUI.Installer.UI.Models.CertStore> CertStores
        {
            get
            {
                // Each read asks the service for a new list rather than returning a stored one.
                return state.LoadCertificateStores();
            }
        }

        public AdminUI.Installer.UI.Models.CertStore SelectedCertStore
        {
            get { return selectedCertStore; }
            set
            {
                // While the option is not 2, assignments are ignored and the previous store is
                // kept. When one is accepted, the state asks the certificate service to pick a
                // certificate from that store and puts the returned name in SelectedCertName.
                if (AllowSelection)
                {
                    selectedCertStore = value;
                    SelectCertificate();
                }
            }
        }
    }
}
