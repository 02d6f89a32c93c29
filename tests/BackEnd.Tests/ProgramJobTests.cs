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
INSERT INTO Transactions (Symbol, Module, TradeDate, Number, TransnumberBuy) VALUES ('EQNR', 'Stocks', '20240115', 100, 0);
INSERT INTO Transactions (Symbol, Module, TradeDate, Number, TransnumberBuy) VALUES ('AAPL', 'Stocks', '20240115', 10, 0);
INSERT INTO Transactions (Symbol, Module, TradeDate, Number, TransnumberBuy) VALUES ('XYZ', 'Stocks', '20240115', 5, 0);
GO
USE [Invest History]
GO
INSERT INTO History (Symbol, RateDate, Rate, Source, Module) VALUES ('EQNR', '{Sql(3)}', 999, 'Manual', 'STOCKS');
";

    public static readonly string[] Prices =
    {
        "instrument,EQNR.OL,Equinor ASA,NO0010096985,NOK,1001,EQUITY,OSL,Energy,Oil & Gas,Norway,https://www.equinor.com,36.2,17.1,9.4,9.7,3",
        "instrument,AAPL,Apple Inc.,US0378331005,USD,1002,EQUITY,NMS,Technology,Consumer Electronics,United States,https://www.apple.com,16.7,0.6,7.4,8.7,3",
        "instrument,NHY.OL,Norsk Hydro ASA,NO0005052605,NOK,1003,EQUITY,OSL,Basic Materials,Aluminum,Norway,https://www.hydro.com,21,10.5,6.1,4.4,2",
        "instrument,USDNOK=X,USD/NOK,,NOK,0,CURRENCY,CCY,,,,,,,,,",
        $"price,EQNR.OL,{Day(3)},268.40,4100000", $"price,EQNR.OL,{Day(2)},271.10,3900000", $"price,EQNR.OL,{Day(1)},269.75,4350000",
        $"price,AAPL,{Day(3)},241.20,51000000", $"price,AAPL,{Day(2)},243.05,48200000", $"price,AAPL,{Day(1)},242.10,45300000",
        $"price,NHY.OL,{Day(1)},71.20,8200000",
        $"price,USDNOK=X,{Day(2)},10.9630,0", $"price,USDNOK=X,{Day(1)},11.0104,0",
    };

    private static Dictionary<string, object> Settings(params (string Key, object Value)[] values) =>
        values.ToDictionary(v => v.Key, v => v.Value);

    [Fact]
    public void P1_StartAndConnect_OpensFiveDatabasesAndWritesBothLogs()
    {
        using var run = new ProgramHarness(Rows, Prices);
        string output = run.Run(Settings(("Yahoo:UseYahoo", false)));

        Assert.Contains("Press a key to exit!", output);
        var databases = new[] { DatabaseHandler.Databases.TotalBase, DatabaseHandler.Databases.ServiceBase, DatabaseHandler.Databases.HistoryBase,
            DatabaseHandler.Databases.LedgerBase, DatabaseHandler.Databases.FundBase };
        Assert.Equal(new[] { "Invest Total", "Invest Service", "Invest History", "Invest Ledger", "Invest Fund" },
            databases.Select(d => d.Connection.Database));
        Assert.All(databases, d => Assert.True(d.HasConnection));
        Assert.Contains("Program started", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "HistoricPriceLog.txt")));
    }

    [Fact]
    public void P1_MissingFiles_EndTheRunWithoutPrices()
    {
        using var run = new ProgramHarness(Rows, Prices);
        File.Delete(Path.Combine(run.Install, "SQLINFO.SYS"));
        string output = run.Run(Settings());
        Assert.DoesNotContain("Press a key to exit!", output);
        Assert.Single(run.History("EQNR"));

        File.Delete(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        Assert.Contains("Can't find file " + Path.Combine(AppContext.BaseDirectory, "appsettings.json").Replace("//", "/"), run.RunMain());
    }

    [Fact]
    public void P2_Yahoo_SavesLastAndDailyPricesOfInstrumentsWithPosition()
    {
        using var run = new ProgramHarness(Rows, Prices);
        string output = run.Run(Settings(("Yahoo:UseYahoo", true), ("IncludeCurrency", false)));

        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 268.40, [Day(2)] = 271.10, [Day(1)] = 269.75, [Day(0)] = 269.75 }, run.History("EQNR"));
        Assert.Equal(new Dictionary<string, double> { [Day(3)] = 241.20, [Day(2)] = 243.05, [Day(1)] = 242.10, [Day(0)] = 242.10 }, run.History("AAPL"));
        Assert.Empty(run.History("NHY"));
        Assert.Contains("XYZ (XYZ.OL) not found in Yahoo!", output);
        Assert.Contains("INSTRUMENTS UPDATED LAST PRICE:2", output);
        Assert.Contains("HISTORIC PRICES UPDATED:6", output);
        Assert.Contains("HISTORIC PRICES UPDATED:6", File.ReadAllText(Path.Combine(run.Install, "MarketDataLog.txt")));
    }
}
