/*
 * Entry point when AdminUI is already installed. DiscoverPackages builds Packages from the bundle
 * packages currently present. Modify passes the ticked package Ids to the IUninstall state and
 * flags the run as an uninstall. RunMigrations loads the existing install's settings from the
 * registry and web config, turns on ModifyMode and moves to ISuccess.
 */
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Modify;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AdminUI.Installer.UI.States
{
    public class ModifyInstall : State, IModifyInstall
    {
        private readonly IShellService shellService;
        private readonly IStateFactory stateFactory;
        private readonly Bundle bundle;
        private readonly IRegistryManager registryManager;
        private readonly IWebConfigReader webConfigReader;
        private readonly IWizardFunctions wizardFunctions;
        private ModifyInstallViewModel viewModel;

        public ObservableCollection<PackageViewModel> Packages { get; } = new ObservableCollection<PackageViewModel>();

        public ModifyInstall(IWizardNavigation wizardNavigation, IShellService shellService, IStateFactory stateFactory, Bundle bundle, IRegistryManager registryManager, IWebConfigReader webConfigReader, IWizardFunctions wizardFunctions) : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));
            this.stateFactory = stateFactory ?? throw new ArgumentNullException(nameof(stateFactory));
            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));
            this.registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            this.webConfigReader = webConfigReader ?? throw new ArgumentNullException(nameof(webConfigReader));
            this.wizardFunctions = wizardFunctions ?? throw new ArgumentNullException(nameof(wizardFunctions));

            viewModel = new ModifyInstallViewModel(this);
        }

        public override AdminUI.Installer.UI.Views.StateViewModel ViewModel => viewModel;

        public void DiscoverPackages()
        {
            Packages.Clear();

            // Only packages whose current state is Present are listed. For example, a bundle with
            // just the AdminUI package present yields one entry named "Uninstall AdminUI". If no
            // package is present, a single entry with Id "All" is shown instead.
            var remainingPackages = bundle.Packages.Any(x => x.CurrentState == PackageState.Present) 
                ? bundle.Packages.Where(w => w.CurrentState == PackageState.Present).Select(x => new PackageViewModel { Id = x.Id, Name = GetName(x), Description = GetDescription(x) }).ToArray()
                : new[] { new PackageViewModel { Id = "All", Name = "Uninstall AdminUI Components", Description = "Completely remove all the existing AdminUI components" } };

            foreach (var package in remainingPackages)
            {
                Packages.Add(package);
            }
        }

        private string GetName(BundlePackage bundlePackage)
        {
            // Looked up by the package's DisplayName. A name not in the table gives an empty Name
            // rather than an error.
            if (PackageTranslations.ContainsKey(bundlePackage.DisplayName))
            {
                return PackageTranslations[bundlePackage.DisplayName].name;
            }
            return string.Empty;
        }

        private string GetDescription(BundlePackage bundlePackage)
        {
            if (PackageTranslations.ContainsKey(bundlePackage.DisplayName))
            {
                return PackageTranslations[bundlePackage.DisplayName].description;
            }
            return string.Empty;
        }

        public override void RunMigrations()
        {
            // The registry path is written into InstallLocation and also used as the folder the
            // web config values are read from, so later screens work on the existing installation.
            var programFolderApplicationPath = registryManager.ReadAdminUIProgramLocation();

            shellService.Settings.InstallLocation = programFolderApplicationPath;
            webConfigReader.ReadValuesIntoSettings(programFolderApplicationPath, shellService.Settings);

            // The wizard copies this flag onto each IModifyViewModel when that view model is read,
            // so Success and the screens after it render in modify mode.
            wizardFunctions.ModifyMode = true;

            this.SetNextState<ISuccess>();
        }

        public override void Modify()
        {
            // This query is lazy; ToArray below snapshots the ticked Ids at this moment, so later
            // check box changes do not alter the list.
            var uninstallList = Packages.Where(w => w.Uninstall).Select(x => x.Id);

            var uninstallState = stateFactory.GetState<IUninstall>();

            uninstallState.UninstallList = uninstallList.ToArray();

            shellService.Settings.IsUninstall = true;

            this.SetNextState<IUninstall>();
        }

        /// <summary>
        /// Keyed by bundle package DisplayName; each value holds the text shown for that package in
        /// the uninstall list. It is public, static and mutable, so a change made anywhere affects
        /// every instance.
        /// </summary>
        public static Dictionary<string, (string name, string description)> PackageTranslations = new Dictionary<string, (string name, string description)>()
        {
            { "AdminUI", ("Uninstall AdminUI", "Completely remove the existing AdminUI Installation") },
            { "IdentityServer Sample", ("Uninstall demo IdentityServer", "Completely remove the existing demo IdentityServer installation") }
        };
    }
}
