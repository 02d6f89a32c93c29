/*
 * Checks how the price program picks instruments, limits dates with PricesFromLast and stores
 * currency rates, by driving its start-up parsing and full runs. Criteria builds an in-memory
 * configuration of defaults with the test's settings laid over them, runs start-parameter parsing
 * with the given arguments, and returns the static SymbolCriteria it produced. The other tests run
 * whole jobs through ProgramHarness on example rows and prices. They then check the console output
 * and the stored price history.
 */
using MarketDataProviderCore;
using Microsoft.Extensions.Configuration;
using Xunit;
using static BackEnd.Tests.ProgramHarness;

namespace BackEnd.Tests;

/// <summary>
/// The rules the price jobs rest on: how the instruments are chosen, the date window with PricesFromLast,
/// and currency rates through every provider.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Settings keys come without the section prefix, which the loop adds, so a test value replaces
    /// a default of the same key.
    /// </summary>
    private static string Criteria(Dictionary<string, string> settings, params string[] args)
    {
        var all = new Dictionary<string, string>
        {
            ["MarketDataProvider:GarrofenPath"] = "inst", ["MarketDataProvider:SymbolList"] = "", ["MarketDataProvider:SymbolCriteria"] = "",
            ["MarketDataProvider:Yahoo:UseYahoo"] = "true"
        };
        foreach (var (key, value) in settings)
            all["MarketDataProvider:" + key] = value;
        Program.Configuration = new ConfigurationBuilder().AddInMemoryCollection(all).Build();
        // Arguments use the "/Name=value" form, as in the second case below.
        new CommonMarketDataRepository().InitializeStartParameters(args);
        return StartParameters.SymbolCriteria;
    }

    [Fact]
    public void SymbolSelection_ListSettingArgumentAndLinkTypeFilter()
    {
        // Both ';' and ',' split the list, giving three quoted symbols.
        Assert.Equal(" AND Symbol IN ('A','B','C')", Criteria(new() { ["SymbolList"] = "A;B,C" }));
        // The argument replaces the "A" from settings, and the quote in O'X is doubled inside the
        // SQL literal.
        Assert.Equal(" AND Symbol IN ('O''X','Y')", Criteria(new() { ["SymbolList"] = "A" }, "/SymbolList=O'X;Y"));
        // With no symbol list and RapidAPI on beside the default Yahoo, the filter names both link
        // types instead.
        Assert.Equal(" AND LinkType IN ('Yahoo','RapidAPI')", Criteria(new() { ["RapidAPI:UseRapidAPI"] = "true" }));
        // With SetYahooCode on, no filter is produced at all.
        Assert.Equal("", Criteria(new() { ["Yahoo:SetYahooCode"] = "true" }));
    }

    [Fact]
    public void PositionCheck_DroppedForAnExplicitListOnly()
    {
        // The extra script sets every instrument's LinkType to Yahoo, so the provider filter does
        // not exclude NHY.
        using var run = new ProgramHarness(ProgramJobTests.Rows + "USE [Invest Total]\nGO\nUPDATE Instruments SET LinkType = 'Yahoo';\n", ProgramJobTests.Prices);
        string output = run.Run(new() { ["IncludeCurrency"] = false, ["Yahoo:SetYahooCode"] = false });
        Assert.Contains("Adding instrument EQNR", output);
        Assert.DoesNotContain("Adding instrument NHY", output);

        // Naming NHY explicitly adds it, though the default run skipped it.
        output = run.Run(new() { ["IncludeCurrency"] = false, ["SymbolList"] = "NHY" });
        Assert.Contains("Adding instrument NHY", output);
    }

    [Fact]
    public void PricesFromLast_FetchesOnlyAfterTheLastStoredDate()
    {
        using var run = new ProgramHarness(ProgramJobTests.Rows, ProgramJobTests.Prices);
        run.Run(new() { ["IncludeCurrency"] = false, ["PricesFromLast"] = true, ["SymbolList"] = "EQNR" });
        // Day(3) keeps its stored 999, showing that only later days were fetched and written.
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 999, [Day(2)] = 271.10, [Day(1)] = 269.75, [Day(0)] = 269.75 }, run.History("EQNR"));

        run.Run(new() { ["IncludeCurrency"] = false, ["PricesFromLast"] = true, ["SymbolList"] = "AAPL", ["Yahoo:UseYahoo"] = false,
            ["Millistream:UseMillistream"] = true, ["Millistream:SetMillistreamCode"] = true });
        // Repeating the run after it reached today must find today as the last date and add no
        // rows, so the count stays at 4.
        run.Run(new() { ["IncludeCurrency"] = false, ["PricesFromLast"] = true, ["SymbolList"] = "AAPL", ["Yahoo:UseYahoo"] = false,
            ["Millistream:UseMillistream"] = true, ["Millistream:SetMillistreamCode"] = true });
        Assert.Contains("Last historic date for Symbol AAPL is " + Today.ToString("yyyy-MM-dd"), run.Output);
        Assert.Equal(4, run.History("AAPL").Count);
    }

    [Fact]
    public void CurrencyRates_RapidAPIAndMillistream_SavedAsForex()
    {
        using var run = new ProgramHarness(ProgramJobTests.Rows, ProgramJobTests.Prices);
        run.Run(new() { ["IncludeCurrency"] = true, ["Yahoo:UseYahoo"] = false, ["RapidAPI:UseRapidAPI"] = true, ["RapidAPI:SetRapidAPICode"] = true });
        Assert.Equal(new Dictionary<string, double> { [Day(2)] = 10.9630, [Day(1)] = 11.0104, [Day(0)] = 11.0104 }, run.History("USD"));

        Assert.All(run.Rows("History", "SELECT Module FROM History WHERE Symbol = 'USD'"), r => Assert.Equal("FOREX", r["Module"]));

        // A fresh harness keeps Millistream's USD rows apart from those RapidAPI stored above.
        using var millistream = new ProgramHarness(ProgramJobTests.Rows, ProgramJobTests.Prices);
        millistream.Run(new() { ["IncludeCurrency"] = true, ["Yahoo:UseYahoo"] = false, ["Millistream:UseMillistream"] = true,
            ["Millistream:SetMillistreamCode"] = true });
        Assert.Equal(new Dictionary<string, double> { [Day(2)] = 10.9630, [Day(1)] = 11.0104, [Day(0)] = 11.0104 }, millistream.History("USD"));
        Assert.All(millistream.Rows("History", "SELECT Module FROM History WHERE Symbol = 'USD'"), r => Assert.Equal("FOREX", r["Module"]));
    }
}
