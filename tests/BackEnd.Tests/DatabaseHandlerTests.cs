/*
 * Checks how DatabaseHandler finds and reads SQLINFO.SYS under StartParameters.ApplicationPath, in
 * its positional form, in its [SQLINFO] key=value form and when the file is absent, and how
 * GetStartParameters reads the start arguments. All of these work through static state
 * (StartParameters, SQLInfo, IsSQLServer), so each test sets ApplicationPath itself before it
 * reads anything. The assembly attribute turns off parallel test runs so that tests cannot
 * overwrite each other's values.
 */
using DatabaseDefinitionCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests;

/// <summary>
/// The start rests on these: where SQLINFO.SYS is looked for, both of its formats, and the start arguments.
/// </summary>
public class DatabaseHandlerTests
{
    /// <summary>
    /// Creates a new, uniquely named folder under the temp folder and writes SQLINFO.SYS there only
    /// when lines are given; called with none it returns a folder without the file, which the
    /// missing-file test needs.
    /// </summary>
    private static string NewFolder(params string[] sqlInfoLines)
    {
        string folder = Directory.CreateTempSubdirectory("sqlinfo").FullName;
        if (sqlInfoLines.Length > 0)
            File.WriteAllLines(Path.Combine(folder, "SQLINFO.SYS"), sqlInfoLines);
        return folder;
    }

    [Fact]
    public void SettingsFile_PositionalLines_GiveServerPrefixAndProvider()
    {
        DatabaseHandler.StartParameters.ApplicationPath = NewFolder("127.0.0.1,14330", "Invest", "MSOLEDBSQL");

        Assert.Equal("", DatabaseHandler.GetSettingsFromFile());
        Assert.True(DatabaseHandler.IsSQLServer);
        Assert.Equal("127.0.0.1,14330", DatabaseHandler.SQLInfo.ServerName);
        // The prefix from the positional form comes back with a trailing space, while the key form
        // in the next test keeps INV_ exactly as written.
        Assert.Equal("Invest ", DatabaseHandler.SQLInfo.SQLPrefix);
        Assert.Equal("MSOLEDBSQL", DatabaseHandler.SQLInfo.Provider);
    }

    [Fact]
    public void SettingsFile_KeyValueSection_ReadsKeysAndKeepsUnderscorePrefix()
    {
        DatabaseHandler.StartParameters.ApplicationPath = NewFolder("[SQLINFO]", "Server=127.0.0.1,14330;TrustServerCertificate=True",
            "Prefix=INV_", "ExternalPrefix=EXT", "CreateViews=1");

        Assert.Equal("", DatabaseHandler.GetSettingsFromFile());
        // The server value is kept whole, including its own ';' and '=' text after the host and
        // port.
        Assert.Equal("127.0.0.1,14330;TrustServerCertificate=True", DatabaseHandler.SQLInfo.ServerName);
        Assert.Equal("INV_", DatabaseHandler.SQLInfo.SQLPrefix);
        Assert.Equal("EXT", DatabaseHandler.SQLInfo.ExternalPrefix);
        Assert.True(DatabaseHandler.SQLInfo.CreateViews);
    }

    [Fact]
    public void SettingsFile_Missing_ReturnsMessageAndNoServer()
    {
        DatabaseHandler.StartParameters.ApplicationPath = NewFolder();

        Assert.StartsWith("No SQLINFO.SYS file found", DatabaseHandler.GetSettingsFromFile());
        Assert.False(DatabaseHandler.IsSQLServer);
        // InitializeDatabase, given the same folder, returns false when the settings file is
        // absent.
        Assert.False(DatabaseHandler.InitializeDatabase(new[] { DatabaseHandler.StartParameters.ApplicationPath }));
    }

    [Fact]
    public void StartParameters_PathWithoutSlashAndOptions_AreTakenCaseInsensitively()
    {
        // The one argument without a leading slash becomes the path, which is expected here as
        // Garrofen. /investor is matched whatever its case, and /Unknown=1 and /opt/x must pass
        // without an exception.
        DatabaseHandler.GetStartParameters(new[] { "GarrofenMarketDataProvider", "/investor=ABC", "/Silent", "/Unknown=1", "/opt/x" });

        Assert.Equal("Garrofen", DatabaseHandler.StartParameters.ApplicationPath);
        Assert.Equal("ABC", DatabaseHandler.StartParameters.Investor);
        Assert.True(DatabaseHandler.StartParameters.Silent);
    }
}
