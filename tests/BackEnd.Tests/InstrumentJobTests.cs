/*
 * Runs Program.Main through ProgramHarness on shared example rows and prices and checks what each
 * run left behind. That covers link types tagged and reset in the Instruments, Stocks and
 * Currency2 tables, and Instruments rows refreshed from summary data. It also covers two XML files
 * written to the install folder. Settings reach each run as a dictionary of keys and values, and
 * SQL appended to the rows changes the example data first. The last test runs once and then calls
 * CommonMarketDataRepository.AddInstrumentPB directly, inspecting its pbInstruments list.
 */
using System.Xml.Linq;
using BusinessBaseCore.Models;
using MarketDataProviderCore;
using Xunit;
using static BackEnd.Tests.ProgramHarness;

namespace BackEnd.Tests;

/// <summary>Link types (P6), instrument refresh (P7) and the XML files (P8), through Program.Main.</summary>
public class InstrumentJobTests
{
    /// <summary>
    /// The example rows and prices are shared with ProgramJobTests, so both classes run on the same
    /// data.
    /// </summary>
    private static string Rows => ProgramJobTests.Rows;
    private static string[] Prices => ProgramJobTests.Prices;

    /// <summary>
    /// Returns the first column of each row and turns DBNull into null, so arrays with null entries
    /// compare equal.
    /// </summary>
    private static object[] Column(ProgramHarness run, string database, string sql) =>
        run.Rows(database, sql).Select(r => r.Values.First() is DBNull ? null : r.Values.First()).ToArray();

    [Fact]
    public void P6_LinkTypes_TaggedOnPricedInstrumentsAndCurrencies_ThenReset()
    {
        using var run = new ProgramHarness(Rows, Prices);
        run.Run(new() { ["IncludeCurrency"] = true, ["Yahoo:SetYahooCode"] = true });
        // Rows are ordered by symbol: the first two get the link type and the last two stay null.
        Assert.Equal(new object[] { "Yahoo", "Yahoo", null, null }, Column(run, "Total", "SELECT LinkType FROM Instruments ORDER BY Symbol"));
        Assert.Equal(new object[] { "", "Yahoo" }, Column(run, "Service", "SELECT LinkType FROM Currency2 ORDER BY Code"));

        // The second run turns tagging off and asks for a reset.
        string output = run.Run(new() { ["IncludeCurrency"] = true, ["Yahoo:SetYahooCode"] = false, ["ResetRICCodes"] = true });
        Assert.Contains("LinkType reset for 3 tazInstruments", output);
        // Tagged rows become empty strings while null rows stay null.
        Assert.Equal(new object[] { "", "", null, null }, Column(run, "Total", "SELECT LinkType FROM Instruments ORDER BY Symbol"));
        Assert.Equal(new object[] { "", "" }, Column(run, "Service", "SELECT LinkType FROM Currency2 ORDER BY Code"));
    }

    [Fact]
    public void P6_LinkTypes_WithoutReplicatedData_TagModuleTablesAndCurrency()
    {
        // With UseReplicatedData set to 0, tagging lands in the Stocks table instead of
        // Instruments.
        using var run = new ProgramHarness(Rows + @"USE [Invest Service]
GO
UPDATE Options SET UseReplicatedData = 0;
GO
USE [Invest Total]
GO
INSERT INTO Stocks (Symbol) VALUES ('EQNR');
INSERT INTO Stocks (Symbol) VALUES ('AAPL');
INSERT INTO Stocks (Symbol) VALUES ('NHY');
", Prices);
        run.Run(new() { ["IncludeCurrency"] = true, ["Yahoo:SetYahooCode"] = true });

        // In symbol order the rows are AAPL, EQNR and NHY, and only NHY stays untagged.
        Assert.Equal(new object[] { "Yahoo", "Yahoo", null }, Column(run, "Total", "SELECT LinkType FROM Stocks ORDER BY Symbol"));
        Assert.Equal(new object[] { null, null, null, null }, Column(run, "Total", "SELECT LinkType FROM Instruments ORDER BY Symbol"));
        Assert.Equal(new object[] { "", "Yahoo" }, Column(run, "Service", "SELECT LinkType FROM Currency2 ORDER BY Code"));
    }

    [Fact]
    public void P7_UpdateInstruments_RefreshesTheInstrumentsRowFromTheSummary()
    {
        using var run = new ProgramHarness(Rows, Prices);
        // Only the instrument refresh is on; currencies are left out.
        run.Run(new() { ["IncludeCurrency"] = false, ["UpdateInstruments"] = true });

        var eqnr = run.Rows("Total", "SELECT * FROM Instruments WHERE Symbol = 'EQNR'").Single();
        Assert.Equal("Equinor ASA", eqnr["SymbolName"]);
        Assert.Equal(("Energy", "Oil & Gas", "Norway", "https://www.equinor.com"), (eqnr["Sector"], eqnr["Industry"], eqnr["Country"], eqnr["WebSite"]));
        Assert.Equal((36.2, 17.1, 9.4, 9.7, 3.0), (eqnr["ESGScore"], eqnr["EnvironmentScore"], eqnr["SocialScore"], eqnr["GovernanceScore"], eqnr["ControversyLevel"]));
        // Only empty fields are filled: RICCode was empty, the exchange code was not.
        Assert.Equal(("EQNR.OL", "XOSL", "Stocks"), (eqnr["RICCode"], eqnr["ExchangeCode"], eqnr["Module"]));
        // The refresh updates rows in place and adds no instrument.
        Assert.Equal(4, run.Rows("Total", "SELECT Symbol FROM Instruments").Count);
    }

    [Fact]
    public void P8_WriteXMLFiles_InstrumentsAndHistoricPricesFromTheSavedPrices()
    {
        // EQNR gets a ticker so its entries can be found by TICKER_CODE in both files.
        using var run = new ProgramHarness(Rows + "USE [Invest Total]\nGO\nUPDATE Instruments SET Ticker = 'EQNR.OL' WHERE Symbol = 'EQNR';\n", Prices);
        run.Run(new() { ["IncludeCurrency"] = false, ["WriteXMLFiles"] = true });

        // The files are read from the harness's install folder.
        var instruments = XDocument.Load(Path.Combine(run.Install, "Instruments.xml")).Root!.Elements("Instrument").ToList();
        var eqnr = instruments.Single(i => (string?)i.Element("TICKER_CODE") == "EQNR.OL");
        Assert.Equal(("NO0010096985", "XOSL", "NOK", "NOR", "269.75"),
            ((string?)eqnr.Element("VP_NO"), (string?)eqnr.Element("TS_EXCH_ID"), (string?)eqnr.Element("ISO_CURR"), (string?)eqnr.Element("COUNTRY_CODE"), (string?)eqnr.Element("CLOSE_PRICE")));
        // Only two instruments are written.
        Assert.Equal(2, instruments.Count);

        // CLOSE_TIMESTAMP is the date as yyyyMMdd followed by 000000.
        var history = XDocument.Load(Path.Combine(run.Install, "HistoricPrices.xml")).Root!.Elements("Instrument")
            .Where(i => (string?)i.Element("TICKER_CODE") == "EQNR.OL").Select(i => ((string?)i.Element("CLOSE_TIMESTAMP"), (string?)i.Element("CLOSE_PRICE")));
        // Today's price comes first, then the saved days from three days back to yesterday in date
        // order.
        Assert.Equal(new[] { (Today.ToString("yyyyMMdd") + "000000", "269.75"), (Today.AddDays(-3).ToString("yyyyMMdd") + "000000", "268.40"),
            (Today.AddDays(-2).ToString("yyyyMMdd") + "000000", "271.10"), (Today.AddDays(-1).ToString("yyyyMMdd") + "000000", "269.75") }, history);
    }

    [Fact]
    public void PBInstrument_TypeExchangeAndCountryRules()
    {
        // Adds ETF1 with an ETF sector, BOND1 with an empty Country, SAP with a German ISIN in
        // EUR, and NOISIN with no ISIN.
        using var run = new ProgramHarness(Rows + @"USE [Invest Total]
GO
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module, Sector) VALUES ('ETF1', 'An ETF', 'SE0000000001', 'SEK', 'Sweden', 'Stocks', 'ETF');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module) VALUES ('BOND1', 'A bond', 'NO0000000002', 'NOK', '', 'Bonds');
INSERT INTO Instruments (Symbol, SymbolName, ISIN, CurrencyCode, Country, Module) VALUES ('SAP', 'SAP', 'DE0007164600', 'EUR', 'Germany', 'Stocks');
INSERT INTO Instruments (Symbol, SymbolName, CurrencyCode, Country, Module) VALUES ('NOISIN', 'No ISIN', 'USD', 'United States', 'Stocks');
", Prices);
        // One run with the price service setting off prepares the databases and settings that the
        // repository reads.
        run.Run(new() { ["Yahoo:UseYahoo"] = false });
        var repository = new CommonMarketDataRepository();
        // Every call below passes the same price.
        var price = new History { Rate = 10m, RateDate = Today };

        Assert.True(repository.AddInstrumentPB("ETF1", price));
        Assert.True(repository.AddInstrumentPB("BOND1", price));
        // A rejected symbol adds nothing, so pbInstruments holds only the accepted ones, in call
        // order: ETF1, BOND1, SAP.
        Assert.False(repository.AddInstrumentPB("XYZ", price));
        Assert.False(repository.AddInstrumentPB("NOSUCH", price));
        Assert.False(repository.AddInstrumentPB("NOISIN", price));
        Assert.True(repository.AddInstrumentPB("SAP", price));

        var etf = repository.pbInstruments[0];
        Assert.Equal(("22", "XSTO", "SWE"), (etf.VP_TYPE, etf.TS_EXCH_ID, etf.COUNTRY_CODE));
        var bond = repository.pbInstruments[1];
        // The bond gets NOR even though its Country column is empty.
        Assert.Equal(("09", "XOSE", "NOR"), (bond.VP_TYPE, bond.TS_EXCH_ID, bond.COUNTRY_CODE));
        Assert.Equal("XRTR", repository.pbInstruments[2].TS_EXCH_ID);           // a EUR share with a German ISIN
        Assert.Equal(3, repository.pbInstruments.Count);
    }
}
