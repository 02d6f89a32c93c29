using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using DatabaseDefinitionCore;
using MarketDataStandIn;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;

namespace BackEnd.Tests;

/// <summary>
/// Runs MarketDataProvider's Program.Main the way a user does: appsettings.json beside the program, an
/// installation folder with SQLINFO.SYS, and both stand-ins on 127.0.0.1 with the shipped schema and the
/// test's own rows and prices.
/// </summary>
public sealed class ProgramHarness : IDisposable
{
    private static readonly string Repo = FindRepo();
    private readonly TdsServer sql;
    private readonly MarketDataServer market;
    private readonly string previousDirectory = Directory.GetCurrentDirectory();

    public string Root { get; } = Directory.CreateTempSubdirectory("mdp").FullName;
    public string Install => Path.Combine(Root, "inst");
    public string Output { get; private set; } = "";
    public static DateTime Today => DateTime.Today;

    /// <param name="rows">T-SQL run after the schema (statements end with ';').</param>
    /// <param name="prices">Lines of the stand-in's price file.</param>
    public ProgramHarness(string rows, params string[] prices)
    {
        string data = Path.Combine(Root, "data");
        File.WriteAllText(Path.Combine(Root, "rows.sql"), rows);
        sql = TdsServer.Start(0, data, new[] { Path.Combine(Repo, "006_MarketDataProviderCore2/Database/MarketDataProvider.sql"), Path.Combine(Root, "rows.sql") });
        File.WriteAllLines(Path.Combine(Root, "prices.csv"), prices);
        market = MarketDataServer.Start(FreePort(), Path.Combine(Root, "prices.csv"));
        Directory.CreateDirectory(Path.Combine(Install, "Stocks"));
        File.WriteAllLines(Path.Combine(Install, "SQLINFO.SYS"), new[] { $"127.0.0.1,{sql.Port};TrustServerCertificate=True", "Invest" });
    }

    /// <summary>Day n before today as 'yyyyMMdd' and as the price file's yyyy-MM-dd.</summary>
    public static string Sql(int daysBack) => Today.AddDays(-daysBack).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
    public static string Day(int daysBack) => Today.AddDays(-daysBack).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Writes appsettings.json from the shipped one with the given settings changed, then runs Main.</summary>
    public string Run(Dictionary<string, object> settings, params string[] args)
    {
        var json = JsonNode.Parse(File.ReadAllText(Path.Combine(Repo, "006_MarketDataProviderCore2/appsettings.json")))!;
        var provider = json["MarketDataProvider"]!;
        string url = $"http://127.0.0.1:{market.Port}";
        provider["GarrofenPath"] = "inst";
        provider["InstrumentXMLPath"] = Install;
        provider["HistoryXMLPath"] = Install;
        provider["RunSilent"] = false;
        provider["Yahoo"]!["YahooUrl"] = url;
        provider["RapidAPI"]!["RapidAPIQuoteUrl"] = url;
        provider["RapidAPI"]!["RapidAPIStockUrl"] = url;
        provider["Millistream"]!["MillistreamUrl"] = url;
        foreach (var (key, value) in settings)
        {
            var parts = key.Split(':');
            var node = parts.SkipLast(1).Aggregate(provider, (n, p) => n[p]!);
            node[parts[^1]] = JsonValue.Create(value);
        }
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), json.ToJsonString());
        return RunMain(args);
    }

    public string RunMain(params string[] args)
    {
        DatabaseHandler.Databases.ServiceBase = null;
        Directory.SetCurrentDirectory(Root);
        var console = new StringWriter();
        var previousOut = Console.Out;
        var previousIn = Console.In;
        Console.SetOut(console);
        Console.SetIn(new StringReader(""));
        try
        {
            MarketDataProviderCore.Program.Main(args);
        }
        finally
        {
            Console.SetOut(previousOut);
            Console.SetIn(previousIn);
        }
        Output = console.ToString();
        return Output;
    }

    /// <summary>Rows of a table in one of the stand-in's databases, each as column name to value.</summary>
    public List<Dictionary<string, object>> Rows(string database, string sqlText)
    {
        using var c = new SqliteConnection("Data Source=" + Path.Combine(Root, "data", "Invest " + database + ".db") + ";Pooling=False");
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sqlText;
        using var r = cmd.ExecuteReader();
        var rows = new List<Dictionary<string, object>>();
        while (r.Read())
            rows.Add(Enumerable.Range(0, r.FieldCount).ToDictionary(r.GetName, i => r.GetValue(i)));
        return rows;
    }

    /// <summary>History rows of a symbol as date (yyyy-MM-dd) to rate.</summary>
    public Dictionary<string, double> History(string symbol) =>
        Rows("History", $"SELECT RateDate, Rate FROM History WHERE Symbol = '{symbol}'")
            .ToDictionary(r => ((string)r["RateDate"])[..10], r => Convert.ToDouble(r["Rate"]));

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        market.Dispose();
        sql.Dispose();
        File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
    }

    private static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static string FindRepo()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }
}
