/*
 * Decides which wizard path to take once the installer starts. It loads the package list into the
 * bundle, runs the shell's detection, and then classifies the launch as a new install, a modify or
 * uninstall, a major upgrade or a downgrade. The static predicates read the shell's launch action
 * and the bundle's requested operation, package states and versions. Navigate tries them in a
 * fixed order and quits the shell when none applies.
 */
using System.Linq;
using AdminUI.Installer.UI.Services;
using AdminUI.Installer.UI.Models;
using AdminUI.Installer.UI.Views;
using AdminUI.Installer.UI.Views.Detect;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Threading.Tasks;
using System;

namespace AdminUI.Installer.UI.States
{
    public class Detect : State, IDetect
    {
        private DetectViewModel viewModel;
        private readonly IShellService shellService;
        private readonly Bundle bundle;
        private readonly IPackageReader packageReader;

        public Detect(IWizardNavigation wizardNavigation, IStateFactory stateFactory, IShellService shellService,
            Bundle bundle, IPackageReader packageReader)
             : base(wizardNavigation, shellService, stateFactory)
        {
            this.shellService = shellService ?? throw new ArgumentNullException(nameof(shellService));

            this.bundle = bundle ?? throw new ArgumentNullException(nameof(bundle));

            this.packageReader = packageReader ?? throw new ArgumentNullException(nameof(packageReader));

            viewModel = new DetectViewModel(this);
        }

        public override StateViewModel ViewModel => viewModel;

        public async Task StartDetect()
        {
            // Packages are loaded first, and the predicates in Navigate read their states after
            // detection has run.
            bundle.Packages = packageReader.LoadPackages();

            await shellService.Detect();

            Navigate();
        }

        private void Navigate()
        {
            // IsNewInstall goes first; besides returning true it marks the settings as a fresh
            // install, so reaching this branch also sets that flag.
            if (IsNewInstall(shellService, bundle))
            {
                SetNextState<ICheckSystemRequirements>();
            }
            else if (IsModifyInstall(shellService, bundle))
            {
                SetNextState<IModifyInstall>();
            }
            else if (IsUpgrade(shellService, bundle))
            {
                // An upgrade from an installed version below 6.3 takes the same-site path; any
                // other upgrade takes the regular upgrade path.
                if (IsSameSiteUpgrade(bundle))
                {
                    SetNextState<ISameSiteUpgrade>();
                } else
                {
                    SetNextState<IUpgrade>();
                }
            }
            else if (IsDowngrade(bundle))
            {
                SetNextState<IDowngrade>();
            }
            else
            {
                // No case matched, so the shell quits instead of showing a step.
                shellService.Quit(true);
            }
        }

        public static bool IsModifyInstall(IShellService shellService, Bundle bundle)
        {
            switch (shellService.Action)
            {
                case LaunchAction.Uninstall:
                case LaunchAction.Modify:
                    return true;
                case LaunchAction.Install:
                    // For a plain install launch, the product counts as present to modify when any
                    // package is already present or the installed version equals the bundled one.
                    if (bundle.RequestedOperation == RelatedOperation.Install || bundle.RequestedOperation == RelatedOperation.None)
                    {
                        return bundle.Packages.Any(x => x.CurrentState == PackageState.Present) || bundle.InstalledVersion == bundle.BundledVersion;
                    }
                    break;
            }

            return false;
        }

        public static bool IsNewInstall(IShellService shellService, Bundle bundle)
        {
            if (shellService.Action == LaunchAction.Install)
            {
                // Example: launch Install, requested operation None, every package Absent and no
                // installed version gives a new install; a single Present package would instead
                // make IsModifyInstall true.
                if ((bundle.RequestedOperation == RelatedOperation.Install || bundle.RequestedOperation == RelatedOperation.None)
                    && bundle.Packages.All(x => x.CurrentState == PackageState.Absent) && (bundle.InstalledVersion == null || bundle.InstalledVersion != bundle.BundledVersion))
                {
                    shellService.Settings.IsFreshInstall = true;
                    return true;
                }
            }
            return false;
        }

        public static bool IsUpgrade(IShellService shellService, Bundle bundle)
        {
            return (shellService.Action == LaunchAction.Install && bundle.RequestedOperation == RelatedOperation.MajorUpgrade);
        }

        public static bool IsSameSiteUpgrade(Bundle bundle)
        {
            return bundle.InstalledVersion < new Version(6,3);
        }

        public static bool IsDowngrade(Bundle bundle)
        {
            return bundle.RequestedOperation == RelatedOperation.Downgrade &&
                   bundle.Packages.All(x => x.CurrentState == PackageState.Obsolete);
        }

    }
}
