/*
 * Final wizard step. It shows the URLs of the installed admin UI, its API Swagger page and, when
 * the sample was installed, the sample identity server, all built from the shared shell settings.
 * On exit it may hand the admin UI address to the process runner, and then it quits the shell.
 */
using System;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Migrations;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Complete;

namespace AdminUI.Installer.UI.States
{
    public class Complete : StepState, IComplete
    {
        private readonly IShellService shellService;
        private readonly IProcessRunner processRunner;
        private CompleteViewModel viewModel;
        public const string SwaggerEndpoint = "swagger";

        /// <summary>
        /// Defaults to true, so the admin UI link is shown on exit unless the user clears it.
        /// </summary>
        public bool LaunchAdminUI { get; set; } = true;

        public Complete(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, IProcessRunner processRunner)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            this.processRunner = processRunner ?? throw new ArgumentNullException(nameof(processRunner));
            
            viewModel = new CompleteViewModel(this);
        }
        public override StateViewModel ViewModel => viewModel;

        public bool MigrationsSuccessful { get; set; }

        public override void Exit()
        {
            // The link is shown only when migrations also succeeded, while Quit runs in every
            // case.
            if (LaunchAdminUI && MigrationsSuccessful)
            {
                processRunner.DisplayHyperlink(new Uri(UrlHelper.CreateUrlString(UIScheme, UIHost, UIPort)));
            }
            shellService.Quit(false);
        }

        public bool InstallingIDSSample => shellService.Settings.InstallSample;

        public string AdminUIUrl => UrlHelper.CreateUrlString(UIScheme, UIHost, UIPort);
        /// <summary>
        /// The same address as AdminUIUrl, with "/swagger" appended.
        /// </summary>
        public string AdminApiSwaggerUrl => $"{UrlHelper.CreateUrlString(UIScheme, UIHost, UIPort)}/{SwaggerEndpoint}";
        public string IDSSampleUrl => UrlHelper.CreateUrlString(SchemeIDS, HostIDS, PortIDS);

        /// <summary>
        /// Each URL is rebuilt from settings on every read, so it reflects edits made on earlier
        /// steps.
        /// </summary>
        private string UIScheme => shellService.Settings.AdminUiSettings.UIScheme;
        private string UIHost => shellService.Settings.AdminUiSettings.UIHostname;
        private int UIPort => shellService.Settings.AdminUiSettings.UIPort;

        private string SchemeIDS => shellService.Settings.AuthoritySettings.Scheme;
        private string HostIDS => shellService.Settings.AuthoritySettings.Hostname;
        private int PortIDS => shellService.Settings.AuthoritySettings.Port;
    }
}
