/*
 * Turns a pipe-separated bnWIN connection string into an ADO.NET SQL Server connection string.
 * GetSqlConnectionParams splits out server, database and credentials, falling back to the class's
 * admin constants when the credential fields are absent. GetConnnectionstring then picks Windows
 * or SQL authentication from those values. Passwords are masked before the input and output are
 * traced.
 */
using Alvedor.bnNETServiceBasics.Service.Contracts;
using Alvedor.bnNETServiceBasics.Logging.Contracts;

namespace Alvedor.bnNETServiceBasics.Service;

public class SqlConnectionService : ISqlConnectionService
{
    protected readonly IServiceBasicsLogger logger;
    protected const string SqlAdminUser     = "kwpadmin";
    protected const string SqlAdminPassword = "<SQL_ADMIN_PASSWORD>";

    public SqlConnectionService(IServiceBasicsLogger logger)
    {
        this.logger = logger;
    }

    public string?GetConnnectionstring(string connectionBnwinStyle)
    {
        logger.LogTrace($"SqlConnectionService.GetConnnectionstring({MaskBnWinPassword(connectionBnwinStyle)})");

        var (server, database, user, password, useWindowsAuth) = GetSqlConnectionParams(connectionBnwinStyle);

        var connectionString = useWindowsAuth
            ? $"Server={server};Database={database};Trusted_Connection=yes;Integrated Security=SSPI;" +
              "Language=German;MultipleActiveResultSets=true;"
            : $"Server={server};Database={database};User Id={user};Password={password};" +
              "Language=German;MultipleActiveResultSets=true;";

        logger.LogTrace(useWindowsAuth ? connectionString : connectionString.Replace("Password=" + password + ";", "Password=***;"));

        return connectionString;
    }

    protected (string server, string database, string user, string password, bool useWindowsAuth)
        GetSqlConnectionParams(string alvedorConnectionString)
    {
        logger.LogTrace($"SqlConnectionService.GetSqlConnectionParams({MaskBnWinPassword(alvedorConnectionString)})");

        // bnWIN-Verbindungsstring ist im Format: 
        // DBI|.\InstanceName|DatabaseName|A|User|Pwd|
        // wobei die letzteen 4 Teile optional sind

        var parts    = alvedorConnectionString.Split('|');
        // The split needs at least three parts, otherwise this index throws
        // IndexOutOfRangeException; server is index 1, database index 2.
        var database = parts[2];
        var server   = parts[1];
        string username, password;

        // Example: "DBI|srv|db|" splits into four parts, so the admin constants apply;
        // "DBI|srv|db|A|u|p|" splits into seven, the trailing '|' adding an empty one, and u and p
        // are used.
        if (parts.Length < 6)
        {
            username = SqlAdminUser;
            password = SqlAdminPassword;
        }
        else
        {
            username = parts[4];
            password = parts[5];
        }
        
        // Windows authentication only when both fields are empty, as in "DBI|srv|db|A|||"; a user
        // without a password still yields SQL authentication.
        bool useWindowsAuth = string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password);
        return (server, database, username, password, useWindowsAuth);
    }

    private static string MaskBnWinPassword(string bnWinConnectionString)
    {
        if (bnWinConnectionString == null) return null;
        var parts = bnWinConnectionString.Split('|');
        // Index 5 is the password field; shorter strings come back unchanged apart from the
        // rejoin.
        if (parts.Length > 5) parts[5] = "***";
        return string.Join("|", parts);
    }
}
