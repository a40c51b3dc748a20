/*
 * Wizard state that removes some or all installed packages. UninstallList holds package ids or the
 * AllPackagesId marker. ModifyInstall turns that list into a requested state for each package,
 * plans a full uninstall or a modify, and applies it while forwarding progress to the view model.
 * It then moves to the modify-complete state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Tests.States;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Uninstall;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AdminUI.Installer.UI.States
{
    public class Uninstall : State, IUninstall
    {
        private readonly IShellService shellService;
        private readonly Bundle bundle;
        private readonly IRegistryManager registryManager;
        /// <summary>
        /// Marker entry in UninstallList that selects every package, whatever other ids the list
        /// also holds.
        /// </summary>
        public const string AllPackagesId = "All";
        private UninstallViewModel viewModel;

        public Uninstall(IWizardNavigation wizardNavigation,
            IShellService shellService,
            IStateFactory stateFactory,
            Bundle bundle,
            IRegistryManager registryManager) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            viewModel = new UninstallViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        /// <summary>
        /// Must be set before ModifyInstall runs, because SetPackageRequestState reads it.
        /// </summary>
        public string[] UninstallList { get; set; }

        public async Task ModifyInstall()
        {
            // Refreshes the UI website name from the registry before planning.
            shellService.Settings.AdminUiSettings.UIWebsiteName = registryManager.ReadAdminUISiteName();

            SetPackageRequestState();

            // Only packages currently present are checked. If every present package is requested
            // Absent, the plan is a full Uninstall; otherwise it is a Modify. For example, with A
            // and B present and a list of [A], B gets None, so the plan is Modify. With no package
            // present, All over an empty set is true, so the plan is Uninstall.
            var AllToRemove = bundle.Packages.Where(x => x.CurrentState == PackageState.Present).All(x => x.RequestedState == RequestState.Absent);
            var action = AllToRemove ? LaunchAction.Uninstall : LaunchAction.Modify;
            await shellService.Plan(action);
            // The handler is attached only around Apply, and detached even if Apply throws; the
            // state then does not advance.
            shellService.ShellProgress += OnShellProgress;
            try
            {
                await shellService.Apply();
            }
            finally
            {
                shellService.ShellProgress -= OnShellProgress;
            }
            SetNextState<IModifyComplete>();
        }

        /// <summary>
        /// Each progress event overwrites the view model's package name and progress value.
        /// </summary>
        public void OnShellProgress(object sender, Models.ProgressEventArgs e)
        {
            viewModel.PackageName = e.PackageName;
            viewModel.Progress = e.Progress;
        }

        private void SetPackageRequestState()
        {
            // An "All" entry anywhere marks every package Absent, including ones not currently
            // present.
            if (UninstallList.Any(x => x == AllPackagesId))
            {
                bundle.Packages.ForEach(x => x.RequestedState = RequestState.Absent);
                return;
            }
            // Listed ids become Absent and every other package becomes None. Ids are matched
            // exactly and case-sensitively.
            bundle.Packages.ForEach(b => b.RequestedState = UninstallList.Contains(b.Id) ? RequestState.Absent : RequestState.None);
        }
    }
}
