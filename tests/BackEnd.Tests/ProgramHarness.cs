using System.Globalization;
using System.Text.Json.Nodes;
using DatabaseDefinitionCore;
using MarketDataStandIn;

namespace BackEnd.Tests;

/// <summary>
/// Runs MarketDataProvider's Program.Main the way a user does: appsettings.json beside the program, an
/// installation folder with SQLINFO.SYS, and both stand-ins on 127.0.0.1 with the shipped schema and the
/// test's own rows and prices.
/// </summary>
public sealed class ProgramHarness : StandInHarness
{
    private readonly MarketDataServer market;

    public string Output { get; private set; } = "";
    public static DateTime Today => DateTime.Today;

    /// <param name="rows">T-SQL run after the schema (statements end with ';').</param>
    /// <param name="prices">Lines of the stand-in's price file.</param>
    public ProgramHarness(string rows, params string[] prices) : base(rows)
    {
        File.WriteAllLines(Path.Combine(Root, "prices.csv"), prices);
        market = MarketDataServer.Start(FreePort(), Path.Combine(Root, "prices.csv"));
        Directory.CreateDirectory(Path.Combine(Install, "Stocks"));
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
        Output = Capture(() => MarketDataProviderCore.Program.Main(args));
        return Output;
    }

    /// <summary>History rows of a symbol as date (yyyy-MM-dd) to rate.</summary>
    public Dictionary<string, double> History(string symbol) =>
        Rows("History", $"SELECT RateDate, Rate FROM History WHERE Symbol = '{symbol}'")
            .ToDictionary(r => ((string)r["RateDate"])[..10], r => Convert.ToDouble(r["Rate"]));

    public override void Dispose()
    {
        market.Dispose();
        base.Dispose();
        File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
    }
}
