/// <summary>
/// Holds the connection-failure text; ExtendedMessage appends the string with each doubled
/// backslash after a dot collapsed, so ".\\SQLEXPRESS" is suggested as ".\SQLEXPRESS".
/// </summary>
public class TestConnectionCommandMessages
{
    public const string TestConnectionStringErrorMessage =
        @"Connection Failed - Please check format of your connection string and if the login details are correct for the database.";

    public static string ExtendedMessage(string connectionString)
    {
        return
            @"Connection Failed - Please check format of your connection string and if the login details are correct for the database. Did you mean: " +
            connectionString.Replace(@".\\", @".\") + "?";
    }
}
