/*
 * Holds the settings for one database connection and assembles a connection string from them each
 * time ConnectionString is read. IsSQLServer chooses between a SQL Server string and an Access OLE
 * DB string. IsTrustedConnection, which starts true, chooses integrated security over User and
 * Password. Nothing is validated or cached, so the string reflects whatever values are set at the
 * moment of reading.
 */
namespace DBConnectionCore;

public class DatabaseConnectionInfo : IDatabaseConnectionInfo
{
    private string? serverName;
    private string? serverAlias;
    private string? databaseName;
    private string? databasePrefix;
    private string? databaseProvider;
    /// <summary>
    /// Defaults to false, so a new instance builds the Access form of the connection string until
    /// this is set.
    /// </summary>
    private bool isSQLServer;
    private string? settingsPath;

    private string? accessPath;
    private string? user;
    private string? password;

    public string? ServerName
    {
        get { return serverName; }
        set { serverName = value; }
    }

    public string? ServerAlias
    {
        get { return serverAlias; }
        set { serverAlias = value; }
    }

    public string? DatabaseName
    {
        get { return databaseName; }
        set { databaseName = value; }
    }

    public string? DatabasePrefix
    {
        get { return databasePrefix; }
        set { databasePrefix = value; }
    }

    public string? DatabaseProvider
    {
        get { return databaseProvider; }
        set { databaseProvider = value; }
    }

    public string? AccessPath
    {
        get { return accessPath; }
        set { accessPath = value; }
    }

    public string? User
    {
        get { return user; }
        set { user = value; }
    }

    public string? Password
    {
        get { return password; }
        set { password = value; }
    }


    /// <summary>
    /// Rebuilt on every get from the current fields, so changing any property changes the next
    /// string returned.
    /// </summary>
    public string? ConnectionString
    {
        get
        {
            string connectionStr = "";
            if (isSQLServer)
            {
                // The catalog is the prefix followed by the name; for example, prefix "Test_" and
                // name "Sales" give "Test_Sales". A null prefix adds nothing.
                string dbName = databasePrefix + databaseName;
                // In trusted mode, User and Password are left out of the string entirely.
                if (isTrustedConnection)
                {
                    connectionStr =
                            $"Integrated Security=SSPI;Initial Catalog={dbName}" +
                            $";Data Source={ServerName}" +
                            ";Connect Timeout=3;MultipleActiveResultSets=True;Encrypt=True";
                }
                else
                {
                    connectionStr =
                            $"Initial Catalog={dbName}" +
                            $";Data Source={ServerName}" +
                            $";User Id={User};Password={Password}" +
                            ";Connect Timeout=3;MultipleActiveResultSets=True;Encrypt=True";
                }
            }
            else  // Access
            {
                string? accessFullName = accessPath;
                // AccessPath must be set before reading this in Access mode. A path ending in
                // ".accdb" gets the ACE 12.0 provider; any other path, such as one ending in
                // ".mdb", gets Jet 4.0.
                if (accessFullName!.EndsWith(".accdb"))
                    connectionStr =
                        $"Provider=Microsoft.ACE.OLEDB.12.0; Jet OLEDB:Database Password={password}; " +
                        $"Data source={accessFullName};";
                else
                    connectionStr = 
                        $"Provider=Microsoft.Jet.OLEDB.4.0; Jet OLEDB:Database Password={password}; " +
                        $"Data source={accessFullName};";
            }
            return connectionStr;
        }
    }

    public string? SettingsPath
    {
        get { return settingsPath; }
        set { settingsPath = value; }
    }

    private bool isTrustedConnection = true;
    /// <summary>
    /// Not used by ConnectionString; it is only stored here for callers to read.
    /// </summary>
    private string collation = "SQL_Latin1_General_CP1_CI_AS";  // Default

    public bool IsSQLServer
    {
        get { return isSQLServer; }
        set { isSQLServer = value; }
    }

    public bool IsTrustedConnection
    {
        get { return isTrustedConnection; }
        set { isTrustedConnection = value; }
    }

    public string Collation
    {
        get { return collation; }
        set { collation = value; }
    }

}
