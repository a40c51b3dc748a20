/*
 * Lists packages from IModifyInstall and lets the user mark them for removal. Modify is enabled
 * only while at least one package has Uninstall set, and Run Migrations is always enabled.
 * Handlers are attached to each PackageViewModel as it enters the shared collection and detached
 * as it leaves, so ticking a box re-evaluates the commands. Loaded triggers DiscoverPackages.
 */
using AdminUI.Installer.UI.States;
using AdminUI.Installer.UI.Views.Buttons;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace AdminUI.Installer.UI.Views.Modify
{
    public class ModifyInstallViewModel : StateViewModel, IButtonsModifyMigrations
    {
        private readonly IModifyInstall state;

        public ModifyInstallViewModel(IModifyInstall state)
        {
            this.state = state ?? throw new ArgumentNullException(nameof(state));

            // Only items added after this subscription get handlers; packages already in the
            // collection at construction are not subscribed.
            state.Packages.CollectionChanged += PackagesOnCollectionChanged;
        }

        private void PackagesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is PackageViewModel packageViewModel)
                    {
                        packageViewModel.PropertyChanged += PackageChanged;
                    }
                }
            }

            // A Replace carries both NewItems and OldItems, so both branches run for it.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is PackageViewModel packageViewModel)
                    {
                        packageViewModel.PropertyChanged -= PackageChanged;
                    }
                }
            }
        }

        private void PackageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Name, Description and Id do not affect CanExecuteModify, so only an Uninstall change
            // triggers re-evaluation.
            if (e.PropertyName == nameof(PackageViewModel.Uninstall))
            {
                RaiseEvaluateCommands();
            }
        }

        public ObservableCollection<PackageViewModel> Packages => state.Packages;

        public override bool CanExecuteModify() => Packages.Any(x => x.Uninstall);
        public override bool CanExecuteRunMigrations() => true;

        public override void Loaded()
        {
            state.DiscoverPackages();
        }
    }
}
