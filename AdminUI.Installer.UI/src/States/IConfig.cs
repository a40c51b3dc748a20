using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Migrations;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The database provider and connection strings step.
    /// </summary>
    public interface IConfig : IState
    {
        /// <summary>
        /// Callers cannot add or remove providers through this read-only collection.
        /// </summary>
        ReadOnlyCollection<string> DatabaseProviders { get; }

        string DataProvider { get; set; }

        string IdentityServerConnection { get; set; }

        string IdentityConnection { get; set; }

        bool TargetIdentityServer4 { get; set; }

        /// <summary>
        /// Has no setter here, so the step can only read it.
        /// </summary>
        bool HideVersionSelect { get; }

        bool Valid();

        ObservableAction TestConnectionStringTask { get; set; }

        Task StartTestConnectionStringTask();

        /// <summary>
        /// Each call returns an action of its own; unlike TestConnectionStringTask it is not held
        /// as a property.
        /// </summary>
        ObservableAction CreateIdentityServerObservable();

        ObservableAction CreateIdentityObservable();
    }
}
