using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AdminUI.Installer.UI.Migrations;

namespace AdminUI.Installer.UI.States
{
    /// <summary>
    /// The auditing step.
    /// </summary>
    public interface IAuditing : IState
    {
        ObservableAction TestConnectionStringTask { get; set; }

        /// <summary>
        /// Read-only dictionary, so the keyed list of cultures cannot be changed through this
        /// property.
        /// </summary>
        ReadOnlyDictionary<string, string> AuditCultures { get; }

        Task StartTestAuditConnectionStringTask();

        bool EnableAudit { get; set; }

        string Culture { get; set; }

        string AuditConnection { get; set; }

        bool Valid();
    }
}
