/*
 * Names the supported database providers and gives a sample connection string for each. The
 * provider values are the exact strings TestConnectionCommand switches on. Each sample begins with
 * "Example: ", so it reads as a hint rather than a usable string.
 */
namespace AdminUI.Installer.UI.Models
{
    public class DatabaseConstants
    {
        public const string SqlServer = "SqlServer";
        public const string MySql = "MySql";
        public const string PostgreSql = "PostgreSql";
        public const string SqlServerExampleConnectionString = "Example: Server=localhost,1433;User Id=docker; Password=Welkom1234!;Database=IdentityExpressDb;";
        public const string MySqlExampleConnectionString = "Example: Server=localhost; Port=3306; Uid=docker;Pwd=Welkom1234!;Database=IdentityExpressDb;";
        public const string PostgreSqlExampleConnectionString = "Example: Server=localhost; Port=5432; Uid=postgres;Pwd=Welkom1234!;Database=IdentityExpressDb;";
    }
}
