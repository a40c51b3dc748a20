/*
 * Runs the wizard step that decides how HTTPS certificates are handled and then moves on to the
 * auditing step. The view model writes the user's choice through CertificateInstallationType into
 * the shared shell settings. Next reads that choice back, may ask the certificate service to
 * create generated certificate info, and rewrites the authority and UI schemes to match. On a
 * major-upgrade install where "None" was chosen, the type becomes "Upgrading" and the schemes are
 * left alone. Loading certificate stores and selecting a certificate are passed to the certificate
 * service, and the selected name is pushed into the view model.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.CertificateSetup;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;

namespace AdminUI.Installer.UI.States
{
    public class CertificateSetup : StepState, ICertificateSetup
    {
        private readonly IShellService shellService;
        private readonly ICertificateService certificateService;
        private readonly Bundle bundle;
        private CertificateSetupViewModel viewModel { get; }

        public CertificateSetup(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, ICertificateService certificateService, Bundle bundle)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.certificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.viewModel = new CertificateSetupViewModel(this);
        }

        /// <summary>
        /// True only when the launch action is Install and the bundle requests a MajorUpgrade; for
        /// example, an Uninstall action with MajorUpgrade gives false.
        /// </summary>
        public bool BundleIsUpgrade => shellService.Action == LaunchAction.Install && bundle.RequestedOperation == RelatedOperation.MajorUpgrade;

        public List<Models.CertStore> LoadCertificateStores()
        {
            return certificateService.LoadCertificateStores();
        }

        public void SelectCertificate(Models.CertStore store)
        {
            var name = certificateService.SelectCertificate(store);
            viewModel.SelectedCertName = name;
        }

        /// <summary>
        /// Held in the shared shell settings rather than in a field, so Next and later steps read
        /// the same value the view model's option setter wrote.
        /// </summary>
        public string CertificateInstallationType { get { return shellService.Settings.CertificateSettings.InstallationType; } set { shellService.Settings.CertificateSettings.InstallationType = value; } }
        public override StateViewModel ViewModel => viewModel;

        public override void Next()
        {
            // In this branch no certificate info is created and neither scheme is touched.
            if (BundleIsUpgrade && CertificateInstallationType == "None")
            {
                CertificateInstallationType = "Upgrading";
            }
            else
            {
                // "CertificateSelected" skips creation and falls through to switching the schemes
                // to https.
                if (CertificateInstallationType == "CertificateGenerated")
                {
                    certificateService.CreateGeneratedCertInfo();
                }

                if (CertificateInstallationType == "None")
                {
                    SetSchemesToHttp();
                }
                else
                {
                    SetSchemesToHttps();
                }
            }
            SetNextState<IAuditing>();
        }

        public void SetSchemesToHttp()
        {
            // The authority scheme changes only when InstallSample is set. The comparison ignores
            // case, so "HTTPS" also becomes "http", and any value other than https is kept.
            if (shellService.Settings.InstallSample && shellService.Settings.AuthoritySettings.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                shellService.Settings.AuthoritySettings.Scheme = "http";
            }

            if (shellService.Settings.AdminUiSettings.UIScheme.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                shellService.Settings.AdminUiSettings.UIScheme = "http";
            }
        }

        public void SetSchemesToHttps()
        {
            // Mirrors SetSchemesToHttp: "HTTP" in any case becomes "https", and the authority
            // scheme changes only when InstallSample is set.
            if (shellService.Settings.InstallSample && shellService.Settings.AuthoritySettings.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
            {
                shellService.Settings.AuthoritySettings.Scheme = "https";
            }

            if (shellService.Settings.AdminUiSettings.UIScheme.Equals("http", StringComparison.OrdinalIgnoreCase))
            {
                shellService.Settings.AdminUiSettings.UIScheme = "https";
            }
        }
    }
}
