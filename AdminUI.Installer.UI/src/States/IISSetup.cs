/*
 * IIS step of the wizard. It edits the admin UI website name and the UI and authority URLs. Each
 * URL property returns a value typed by the user when one is set, and otherwise builds the URL
 * from the scheme, host and port in the shared settings. Valid parses both URLs back into those
 * settings, rebuilds them and checks that they are well-formed absolute URIs, and Next moves to
 * certificate setup only when that check passes.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.IISSetup;

namespace AdminUI.Installer.UI.States
{
    public class IISSetup : StepState, IIISSetup
    {
        private readonly IShellService shellService;

        private IISSetupViewModel viewModel;
        /// <summary>
        /// Holds the URL text typed by the user; null or empty means the properties fall back to
        /// the settings.
        /// </summary>
        private string uiUrl;
        private string authorityUrl;

        public IISSetup(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory)
             : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            viewModel = new IISSetupViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        public string UIWebsiteName { get => shellService.Settings.AdminUiSettings.UIWebsiteName; set => shellService.Settings.AdminUiSettings.UIWebsiteName = value; }

        public string AuthorityUrl
        { 
            get
            {
                if (string.IsNullOrEmpty(authorityUrl))
                {
                    // With no authority hostname saved yet, the default offered is https on
                    // localhost, port 5003.
                    if (string.IsNullOrEmpty(shellService.Settings.AuthoritySettings.Hostname))
                        return UrlHelper.CreateUrlString("https", "localhost", 5003);
                    return UrlHelper.CreateUrlString(
                        shellService.Settings.AuthoritySettings.Scheme,
                        shellService.Settings.AuthoritySettings.Hostname,
                        shellService.Settings.AuthoritySettings.Port);
                }
                else
                {
                    return authorityUrl;
                }
            }
            // Setting an empty string makes the getter go back to building the URL from settings.
            set
            {
                this.authorityUrl = value;
            }
        }
        

        public string UiUrl
        {
            get
            {
                if (string.IsNullOrEmpty(uiUrl))
                {
                    return UrlHelper.CreateUrlString(
                        shellService.Settings.AdminUiSettings.UIScheme,
                        shellService.Settings.AdminUiSettings.UIHostname,
                        shellService.Settings.AdminUiSettings.UIPort);
                } else
                {
                    return uiUrl;
                }
            }
            set
            {
                this.uiUrl = value;
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different machine name.
        /// </summary>
        protected virtual string MachineName => Environment.MachineName;

        private string TryGetMachineName()
        {
            // Falls back to "localhost" when the machine name is null or empty.
            string result = "localhost";
            var machineName = MachineName;
            if (!string.IsNullOrEmpty(machineName))
                result = machineName;
            return result;
        }

        private void DeconstructUI(string value)
        {
            // Passes setters for the scheme, host and port so that the parsed parts of the URL are
            // written into the UI settings.
            UrlHelper.Deconstructor(
                value,
                (settings, s) => settings.UIScheme = s,
                (settings, s) => settings.UIHostname = s,
                (settings, i) => settings.UIPort = i,
                shellService.Settings.AdminUiSettings);
        }

        public bool Valid()
        {
            // Valid writes both URLs into settings first, so calling it changes settings; the
            // checks then run on the values rebuilt from those settings.
            DeconstructUI(UiUrl);
            DeconstructAuthority(AuthorityUrl);

            var formattedUIUrl = UrlHelper.CreateUrlString(
                shellService.Settings.AdminUiSettings.UIScheme, 
                shellService.Settings.AdminUiSettings.UIHostname, 
                shellService.Settings.AdminUiSettings.UIPort);

            var formattedAuthUrl = UrlHelper.CreateUrlString(
                shellService.Settings.AuthoritySettings.Scheme, 
                shellService.Settings.AuthoritySettings.Hostname, 
                shellService.Settings.AuthoritySettings.Port);

            // All four conditions must hold: a website name, both rebuilt URLs absolute and
            // well-formed, and a non-empty authority URL.
            return
                !string.IsNullOrEmpty(UIWebsiteName) && Uri.IsWellFormedUriString(formattedUIUrl, UriKind.Absolute) &&
                Uri.IsWellFormedUriString(formattedAuthUrl, UriKind.Absolute) && !string.IsNullOrEmpty(AuthorityUrl);
        }

        private void DeconstructAuthority(string value)
        {
            UrlHelper.Deconstructor(
                value, 
                (settings, s) => settings.Scheme = s, 
                (settings, s) => settings.Hostname = s, 
                (settings, i) => settings.Port = i,
                shellService.Settings.AuthoritySettings);
        }

        public override void Next()
        {
            if (Valid())
            {
                SetNextState<ICertificateSetup>();
            }
        }
    }
}
