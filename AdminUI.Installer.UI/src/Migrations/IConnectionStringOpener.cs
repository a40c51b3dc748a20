namespace AdminUI.Installer.UI.Migrations
{
    using System.Data.Common;
    using System.Threading.Tasks;

    /// <summary>
    /// Opens a database connection.
    /// </summary>
    public interface IConnectionStringOpener
    {
        Task OpenConnection(DbConnection dbConnection);
    }
}
