using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Migrations;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// Runs the chosen migrations.
    /// </summary>
    public interface IMigrations : IState
    {
        /// <summary>
        /// Observable, so a bound view sees actions as they are added or removed.
        /// </summary>
        ObservableCollection<ObservableAction> Tasks { get; }

        Task StartMigrations();

        bool InstallingIDSSample();
    }
}
