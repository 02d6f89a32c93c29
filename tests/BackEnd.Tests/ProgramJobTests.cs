/*
 * Runs MarketDataProvider's Program.Main end to end through ProgramHarness and checks what it
 * prints, what it writes to its log files and what it stores in the History and Instruments
 * tables. Rows is T-SQL run after the schema, switching databases with USE and GO. Prices are the
 * lines of the price server's file: instrument lines describe symbols, and price lines give a
 * date, a close and a volume. Dates in both are counted back from today through Sql and Day, so
 * the expected keys hold on whatever day the tests run. Each test picks its providers and options
 * by overriding appsettings keys through Settings.
 */
using DatabaseDefinitionCore;
using Xunit;
using static BackEnd.Tests.ProgramHarness;

namespace BackEnd.Tests;

/// <summary>
/// One test a job, through Program.Main with both stand-ins: three instruments with positions (AAPL in USD,
/// XYZ unknown to the providers), NHY without a position, and history already stored for EQNR.
/// </summary>
public class ProgramJobTests
{
    /// <summary>
    /// The EQNR row at three days back, with rate 999 and source Manual, shows whether fetched
    /// prices replace stored ones: P2 expects 268.40 on that day, while P9 with
    /// DoNotOverwriteHistoricPrices expects 999. ProTransactions give positions to EQNR, AAPL and
    /// XYZ only, so NHY has none.
    /// </summary>
    public static readonly string Rows = $@"
USE [Invest Service]
GO
INSERT INTO Options (BaseCurrency, UseReplicatedData) VALUES ('NOK', 1);
INSERT INTO Currency2 (Code, Divide, LinkType) VALUES ('NOK', 1, '');
INSERT INTO Currency2 (Code, Divide, LinkType) VALUES ('USD', 1, '');
INSERT INTO CountryCodes (Country, StockCode, ISOCode, YahooCode) VALUES ('Norway', 'NO', 'NOR', 'OL');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, CalculationFactor) VALUES ('EQNR', 'Equinor', 'NO0010096985', 'NOK', 'Norway', 'Stocks', '', 'XOSL', 1);
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, ExchangeCode, CalculationFactor) VALUES ('AAPL', 'Apple', 'US0378331005', 'USD', 'United States', 'Stocks', 'AAPL', 'XNAS', 1);
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, CalculationFactor) VALUES ('NHY', 'Norsk Hydro', 'NO0005052605', 'NOK', 'Norway', 'Stocks', '', 1);
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, RICCode, CalculationFactor) VALUES ('XYZ', 'Unlisted', '', 'NOK', 'Norway', 'Stocks', 'XYZ.OL', 1);
INSERT INTO ProTransactions (Transnumber, Symbol, TradeDate, Number, TransnumberBuy) VALUES (1, 'EQNR', '20240115', 100, 0);
INSERT INTO ProTransactions (Transnumber, Symbol, TradeDate, Number, TransnumberBuy) VALUES (2, 'AAPL', '20240115', 10, 0);
INSERT INTO ProTransactions (Transnumber, Symbol, TradeDate, Number, TransnumberBuy) VALUES (3, 'XYZ', '20240115', 5, 0);
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('EQNR', '{Sql(3)}', 999, 'Manual', 'STOCKS');
";

    /// <summary>
    /// Instrument lines name EQNR and NHY as EQNR.OL and NHY.OL and AAPL as AAPL, and carry 1001 to
    /// 1003 as the codes P4 looks for. No line names XYZ.OL, so XYZ is reported as not found. NHY
    /// has a close for yesterday only, and the currency pairs have closes for two days back and for
    /// yesterday.
    /// </summary>
    public static readonly string[] Prices =
    {
        "instrument,EQNR.OL,Equinor ASA,NO0010096985,NOK,1001,EQUITY,OSL,Energy,Oil & Gas,Norway,https://www.equinor.com,36.2,17.1,9.4,9.7,3",
        "instrument,AAPL,Apple Inc.,US0378331005,USD,1002,EQUITY,NMS,Technology,Consumer Electronics,United States,https://www.apple.com,16.7,0.6,7.4,8.7,3",
        "instrument,NHY.OL,Norsk Hydro ASA,NO0005052605,NOK,1003,EQUITY,OSL,Basic Materials,Aluminum,Norway,https://www.hydro.com,21,10.5,6.1,4.4,2",
        "instrument,USDNOK=X,USD/NOK,,NOK,0,CURRENCY,CCY,,,,,,,,,",
        "instrument,USDNOK,USD/NOK Spot,,NOK,132,CURRENCY,CCY,,,,,,,,,",
        "instrument,SEKNOK=X,SEK/NOK,,NOK,0,CURRENCY,CCY,,,,,,,,,",
        $"price,EQNR.OL,{Day(3)},268.40,4100000", $"price,EQNR.OL,{Day(2)},271.10,3900000", $"price,EQNR.OL,{Day(1)},269.75,4350000",
        $"price,AAPL,{Day(3)},241.20,51000000", $"price,AAPL,{Day(2)},243.05,48200000", $"price,AAPL,{Day(1)},242.10,45300000",
        $"price,NHY.OL,{Day(1)},71.20,8200000",
        $"price,USDNOK=X,{Day(2)},10.9630,0", $"price,USDNOK=X,{Day(1)},11.0104,0",
        $"price,USDNOK,{Day(2)},10.9630,0", $"price,USDNOK,{Day(1)},11.0104,0",
        $"price,SEKNOK=X,{Day(2)},0.9512,0", $"price,SEKNOK=X,{Day(1)},0.9498,0",
    };

    /// <summary>
    /// Builds the settings dictionary that Run applies. A key with ':' reaches a nested section of
    /// the MarketDataProvider block, as Yahoo:UseYahoo does, and a repeated key makes ToDictionary
    /// throw.
    /// </summary>
    private static Dictionary<string, object> Settings(params (string Key, object Value)[] values) =>
        values.ToDictionary(v => v.Key, v => v.Value);

    [Fact]
    public void P1_StartAndConnect_OpensFiveDatabasesAndWritesBothLogs()
    {
        using var run = new ProgramHarness(Rows, Prices);
        // With Yahoo turned off, the run only starts, connects and logs.
        string output = run.Run(Settings(("Yahoo:UseYahoo", false)));

        Assert.Contains("Press a key to exit!", output);
        var databases = new[] { DatabaseHandler.Databases.TotalBase, DatabaseHandler.Databases.ServiceBase, DatabaseHandler.Databases.HistoryBase,
            DatabaseHandler.Databases.LedgerBase, DatabaseHandler.Databases.FundBase };
        Assert.Equal(new[] { "Invest Total", "Invest Service", "Invest History", "Invest Ledger", "Invest Fund" },
            databases.Select(d => d.Connection.Database));
        Assert.All(databases, d => Assert.True(d.HasConnection));
        // HistoricPriceLog.txt is written beside the test binaries, apart from MarketDataLog.txt
        // in the installation folder.
        Assert.Contains("Program started", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "HistoricPriceLog.txt")));
    }

    [Fact]
    public void P1_MissingFiles_EndTheRunWithoutPrices()
    {
        using var run = new ProgramHarness(Rows, Prices);
        File.Delete(Path.Combine(run.Install, "SQLINFO.SYS"));
        string output = run.Run(Settings());
        Assert.DoesNotContain("Press a key to exit!", output);
        // Without SQLINFO.SYS nothing is priced, so EQNR keeps only its stored row.
        Assert.Single(run.History("EQNR"));

        File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        // RunMain does not write appsettings.json the way Run does, so Main finds no settings file
        // and prints its path.
        Assert.Contains("Can't find file " + Path.Combine(AppContext.BaseDirectory, "appsettings.json").Replace("//", "/"), run.RunMain());
    }

    [Fact]
    public void P10_RunSilent_PrintsNoProgressButLogsIt_DebugPrintsSteps()
    {
        using var run = new ProgramHarness(Rows, Prices);
        string output = run.Run(new() { ["RunSilent"] = true, ["IncludeCurrency"] = false }, "inst", "/DEBUG");

        // RunSilent keeps progress lines off the console but still writes them to
        // MarketDataLog.txt, and /DEBUG prints the steps of the start.
        Assert.DoesNotContain("Adding instrument EQNR", output);
        Assert.Contains("Configuration = builder.Build();", output);
        Assert.Contains("Adding instrument EQNR", File.ReadAllText(Path.Combine(run.Install, "MarketDataLog.txt")));
        Assert.Contains("Program started with arguments : inst /DEBUG", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "HistoricPriceLog.txt")));
    }

    [Fact]
    public void P2_Yahoo_SavesLastAndDailyPricesOfInstrumentsWithPosition()
    {
        using var run = new ProgramHarness(Rows, Prices);
        string output = run.Run(Settings(("Yahoo:UseYahoo", true), ("IncludeCurrency", false)));

        // EQNR gets three closes from the file, with 268.40 replacing the stored 999. Today's row
        // repeats the last close, 269.75, because the file has no price for today. Two instruments
        // times three days give HISTORIC PRICES UPDATED:6.
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 268.40, [Day(2)] = 271.10, [Day(1)] = 269.75, [Day(0)] = 269.75 }, run.History("EQNR"));
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 241.20, [Day(2)] = 243.05, [Day(1)] = 242.10, [Day(0)] = 242.10 }, run.History("AAPL"));
        // NHY has a price in the file but no position, so nothing is stored for it.
        Assert.Empty(run.History("NHY"));
        // The daily closes carry no volume; only today's quote does.
        Assert.Equal(new object[] { 45300000.0, DBNull.Value }, run.Rows("History", "SELECT DISTINCT Volume FROM History WHERE Symbol = 'AAPL' ORDER BY Volume DESC").Select(r => r["Volume"]));
        Assert.Contains("XYZ (XYZ.OL) not found in Yahoo!", output);
        Assert.Contains("INSTRUMENTS UPDATED LAST PRICE:2", output);
        Assert.Contains("HISTORIC PRICES UPDATED:6", output);
        Assert.Contains("HISTORIC PRICES UPDATED:6", File.ReadAllText(Path.Combine(run.Install, "MarketDataLog.txt")));
    }

    [Fact]
    public void P3_RapidAPI_SavesPricesAndTagsLinkType()
    {
        using var run = new ProgramHarness(Rows, Prices);
        string output = run.Run(Settings(("Yahoo:UseYahoo", false), ("RapidAPI:UseRapidAPI", true), ("RapidAPI:SetRapidAPICode", true), ("IncludeCurrency", false)));

        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 268.40, [Day(2)] = 271.10, [Day(1)] = 269.75, [Day(0)] = 269.75 }, run.History("EQNR"));
        Assert.Equal(4, run.History("AAPL").Count);
        Assert.All(run.Rows("History", "SELECT Source, Volume FROM History WHERE RateDate < date('now')"), r => Assert.Equal("RapidAPI", r["Source"]));
        Assert.Contains("XYZ (XYZ.OL) not found in RapidAPI!", output);
        Assert.Contains("HISTORIC PRICES UPDATED:6", output);
        // Ordered by symbol, the rows are AAPL, EQNR, NHY and XYZ. Only the two priced instruments
        // are tagged; NHY (no position) and XYZ (not found) are left null.
        Assert.Equal(new[] { "RapidAPI", "RapidAPI", null, null },
            run.Rows("Total", "SELECT LinkType FROM Instruments ORDER BY Symbol").Select(r => r["LinkType"] as string));
    }

    [Fact]
    public void P4_Millistream_FindsInsrefByRicCodeOrIsin()
    {
        // AAPL's RICCode becomes 1002, the code on its instrument line. EQNR keeps an empty
        // RICCode, so its code 1001 has to come from its ISIN.
        using var run = new ProgramHarness(Rows + "USE [Invest Total]\nGO\nUPDATE Instruments SET RICCode = '1002' WHERE Symbol = 'AAPL';\n", Prices);
        string output = run.Run(Settings(("Yahoo:UseYahoo", false), ("Millistream:UseMillistream", true), ("Millistream:SetMillistreamCode", true), ("IncludeCurrency", false)));

        Assert.Contains("Adding instrument EQNR, MillistreamCode 1001", output);
        Assert.Contains("Adding instrument AAPL, MillistreamCode 1002", output);
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 268.40, [Day(2)] = 271.10, [Day(1)] = 269.75, [Day(0)] = 269.75 }, run.History("EQNR"));
        Assert.Equal(4, run.History("AAPL").Count);
        Assert.Contains("HISTORIC PRICES UPDATED:6", output);
    }

    [Fact]
    public void P5_CurrencyRates_SavedAsForexScaledByDivide()
    {
        // SEK is added with Divide 100 and gets a position through ERIC, which no instrument line
        // names.
        string rows = Rows + @"USE [Invest Service]
GO
INSERT INTO Currency2 (Code, Divide, LinkType) VALUES ('SEK', 100, '');
GO
USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, ISIN, CurrencyCode, Country, Module, RICCode, CalculationFactor) VALUES ('ERIC', 'SE0000108656', 'SEK', 'Sweden', 'Stocks', 'ERIC-B.ST', 1);
INSERT INTO ProTransactions (Transnumber, Symbol, TradeDate, Number, TransnumberBuy) VALUES (4, 'ERIC', '20240115', 50, 0);
";
        using var run = new ProgramHarness(rows, Prices);
        run.Run(Settings(("Yahoo:UseYahoo", true), ("IncludeCurrency", true)));

        // USD has no row for three days back because the file has no rate that day, and today's
        // row repeats yesterday's rate.
        Assert.Equal(new Dictionary<string, double> { [Day(2)] = 10.9630, [Day(1)] = 11.0104, [Day(0)] = 11.0104 }, run.History("USD"));
        // SEK rates are scaled by Divide: 0.9512 x 100 = 95.12 and 0.9498 x 100 = 94.98.
        Assert.Equal(new Dictionary<string, double> { [Day(2)] = 95.12, [Day(1)] = 94.98, [Day(0)] = 94.98 }, run.History("SEK"));
        Assert.All(run.Rows("History", "SELECT Module FROM History WHERE Symbol IN ('USD', 'SEK')"), r => Assert.Equal("FOREX", r["Module"]));
    }

    [Fact]
    public void P9_SymbolListAndWindow_PriceOnlyTheChosenInstrumentsInsideTheDates()
    {
        using var run = new ProgramHarness(Rows, Prices);
        // StartDate and EndDate are given as dd.MM.yyyy, here three days back and two days back.
        string output = run.Run(Settings(("IncludeCurrency", false), ("SymbolList", "EQNR;NHY"), ("DoNotOverwriteHistoricPrices", true),
            ("StartDate", Today.AddDays(-3).ToString("dd.MM.yyyy")), ("EndDate", Today.AddDays(-2).ToString("dd.MM.yyyy"))));

        // The existing row is kept, no last price is saved (EndDate is not today) and nothing after EndDate.
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 999, [Day(2)] = 271.10 }, run.History("EQNR"));
        // AAPL has a position but is not in the list.
        Assert.Empty(run.History("AAPL"));
        // An explicit list drops the position check, so NHY (no position) is priced too.
        Assert.Contains("Adding instrument NHY", output);

        // The /SymbolList=AAPL start argument replaces the list, while the appsettings.json from
        // the last Run, with the same dates, stays in place. AAPL therefore gets only the two days
        // inside the window.
        run.RunMain("inst", "/SymbolList=AAPL");
        Assert.Equal(new[] { Day(3), Day(2) }, run.History("AAPL").Keys.OrderBy(d => d));
    }
}
