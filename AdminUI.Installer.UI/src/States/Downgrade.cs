/*
 * Wizard state that shows the installed and bundled versions as strings for its view model. Its
 * only action is Exit, which quits the shell.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Downgrade;
using System;

namespace AdminUI.Installer.UI.States
{
    public class Downgrade : State, IDowngrade
    {
        private readonly IShellService shellService;
        private Bundle bundle;
        private DowngradeViewModel viewModel;

        public Downgrade(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, Bundle bundle)
            : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            viewModel = new DowngradeViewModel(this);
        }

        public string InstalledVersion => bundle.InstalledVersion.ToString();
        public string BundleVersion => bundle.BundledVersion.ToString();
        public override StateViewModel ViewModel => viewModel;

        /// <summary>
        /// Passes true to Quit, the same flag the upgrade states' Cancel uses, while
        /// ModifyComplete.Exit passes false.
        /// </summary>
        public override void Exit()
        {
            shellService.Quit(true);
        }
    }
}
