using System.Collections.ObjectModel;
using AdminUI.Installer.UI.Views.Modify;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Lists the installed packages to remove, or reruns the migrations.
    /// </summary>
    public interface IModifyInstall : IState
    {
        ObservableCollection<PackageViewModel> Packages { get; }

        void DiscoverPackages();
    }
}
