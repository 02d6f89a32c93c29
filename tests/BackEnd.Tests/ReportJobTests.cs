/*
 * Checks the report module in two ways. The R1 to R4 jobs run through LibraryHarness and are
 * judged by their printed output. The ParseSQL tests call SQLParser directly to see how «»
 * placeholders and helper calls expand into SQL, with dates written as 'yyyyMMdd'. SQLParser gets
 * a null database where no lookup is needed; tests that need data run a job first so
 * DatabaseHandler.Databases is ready. DatabaseHandler.AllowedModules flags are static, so each
 * test that changes them restores the old values in a finally block.
 */
using DatabaseDefinitionCore;
using Xunit;

namespace BackEnd.Tests;

/// <summary>The report catalogue, set-ups, runs and rendering (R1-R4), and the report SQL's parsing rules.</summary>
public class ReportJobTests
{
    [Fact]
    public void R1_Catalogue_ReadFromTheFilesAndListedFromTheSetUps()
    {
        using var run = new LibraryHarness();
        string output = run.Run("R1");

        // Each base report prints its name, local name, category and columns.
        Assert.Contains("base reports:\n  Total Positions (Beholdning), category 1: Investor;Symbol;Name;Holding;Price;Value\n  Total Trades (Handler), category 2:", output);
        Assert.Contains("  CurrencyRate 'Currency rate' N: HistoricCurrencyRate(«ReportEndDate»)\n  Amount 'Amount «BaseCurrency»' S:", output);
        // A module with no columns file reports False and names the missing file.
        Assert.Contains("ReadColumnsFromFile Fund:\n  False Can't find ReportColumnsFund.xml!", output);
        // Each CreateNewReport call reports 3, and the two threes make the six set-ups listed
        // below.
        Assert.Contains("GetReportList Total before any set-up:\n  (0 items)\nCreateNewReport Positions:\n  3\nCreateNewReport Trades:\n  3", output);
        // An unknown report name creates nothing and returns 0 with a message.
        Assert.Contains("0 There is no base report of Module Total and report name Unknown!", output);
        Assert.Contains("  Module=Total, ReportName=Trades, ReportSet=Standard Affärer, Language=Svenska\n  (6 items)", output);
        Assert.Contains("GetReportList Total Positions Norsk:\n  Module=Total, ReportName=Positions, ReportSet=Standard Beholdning, Language=Norsk\n  (1 items)", output);
    }

    [Fact]
    public void R2_SetUp_ColumnsHeaderAndCriteriaSavedAsANewFavouriteSet()
    {
        using var run = new LibraryHarness();
        string output = run.Run("R2", "INV1");

        Assert.Contains("  Value 'Value': Sum(", output);
        // Captions are set apart from column names, so Holding shows as Units in the saved set-up.
        Assert.Contains("SetColumnValues ColCaption:\n  Investor;Symbol;Units;Price;Value;", output);
        Assert.Contains("  ReportTitle=Positions of INV1\n", output);
        Assert.Contains("  CompanyName=Example Asset Management\n", output);
        // The criteria string begins with AND so it can be appended to a WHERE clause.
        Assert.Contains("UpdateSimpleCriteria:\n   AND Investor='INV1'", output);
        Assert.Contains("SaveCurrentReport:\n  True\nSetFavoritesFlag:\n  True", output);
        // The table layout is stored with a comma as the decimal separator.
        Assert.Contains("saved set-up:\n  5 columns Investor;Symbol;Holding;Price;Value; captions Investor;Symbol;Units;Price;Value; investor INV1, favourite True, " +
                        "descending True, sort column Value, title Positions of INV1, table Left=1,683;Top=40;Height=50;Width=97,257;\n", output);
    }

    [Fact]
    public void R3_Run_PositionsAndTradesComputedFromTheExampleRows()
    {
        // Adds a SEK buy and a 20 000 bond buy to INV1.
        using var run = new LibraryHarness(TradeJobTests.SekBuy +
            "INSERT INTO ProTransactions (Transnumber, Symbol, Investor, Portfolio, TradeDate, Number, Rest, Rate, Expenses, CurrencyTrade, CurrencyRate, CurrencyRateBuy, TransType, Type, TransnumberBuy)" +
            " VALUES (91, 'NOR27', 'INV1', 'P1', '20241203', 20000, 20000, 100.5, 0, 'NOK', 1, 1, 'Buy', 'Buy', 0);");
        string output = run.Run("R3", "INV1", "2024-10-01", "2024-12-31");

        Assert.Contains("  Investor=INV1, Symbol=AAPL, Name=Apple, Holding=6, Price=252.200000, Value=1513.", output);
        Assert.Contains("  Investor=INV1, Symbol=EQNR, Name=Equinor, Holding=100, Price=270.500000, Value=27050\n", output);
        // 120 000 × 101.5 / 100 = 121 800, because the bond price is a percent of nominal.
        Assert.Contains("  Investor=INV1, Symbol=NOR27, Name=Norwegian bond 2027, Holding=120000, Price=101.500000, Value=121800\n", output);
        Assert.Contains(",(SELECT TOP 1 Rate FROM History WHERE RateDate <= '20241231' AND Symbol=Transactions.Symbol ORDER BY RateDate DESC) As [Price],", output);
        Assert.Contains("(CASE WHEN Currency2.[Code]='NOK' THEN 1 ELSE (SELECT TOP 1 Rate FROM History WHERE RateDate <= '20241231'", output);
        // 10 × 220 × 11.35 = 24 970.
        Assert.Contains("  Trade date=2024-10-02, Symbol=AAPL, Type=Buy, Number=10.000000, Rate=220.000000, Currency=USD, Currency rate=11.35, Amount NOK=24970\n", output);
        // A sale prints negative: -4 × 240 × 11.35 = -10 896.
        Assert.Contains("  Trade date=2024-11-15, Symbol=AAPL, Type=Sale, Number=-4.000000, Rate=240.000000, Currency=USD, Currency rate=11.35, Amount NOK=-10896\n", output);
        // 100 × 250 × 103.2 / 100 = 25 800.
        Assert.Contains("Symbol=VOLV, Type=Buy, Number=100.000000, Rate=250.000000, Currency=SEK, Currency rate=103.2, Amount NOK=25800\n", output);   // SEK per 100
        // 20 000 × 100.5 / 100 = 20 100.
        Assert.Contains("Symbol=NOR27, Type=Buy, Number=20000.000000, Rate=100.500000, Currency=NOK, Currency rate=1, Amount NOK=20100\n", output);   // percent of nominal
        Assert.Contains("ReportHeaderTable Trades:\n  ReportTitle=Trades, ReportSet=Default Trades, ", output);
        // Dates in the report header print as dd.MM.yyyy.
        Assert.Contains("StartDate=01.10.2024, EndDate=31.12.2024, Module=Total", output);
    }

    [Fact]
    public void R4_Render_HandsTheReportToTheRenderer()
    {
        using var run = new LibraryHarness();
        string output = run.Run("R4", "INV1", "2024-12-31");

        Assert.Contains("GetRDLReport:\n  Positions: 5 rows of Investor, Symbol, Name, Holding, Price, Value\n", output);
        Assert.Contains("GetRDLReport header:\n  ReportTitle=Positions, ", output);
    }

    [Fact]
    public void ParseSQL_HelperCallsAtTheStartAndQuarterDatesConverted()
    {
        var settings = new ReportSettings { ReportEndDate = new DateTime(2024, 5, 15) };
        // A null database is enough for expansions that need no lookup.
        string parsed(string sql) => new SQLParser(null).ParseSQL(null, settings, sql);

        // NOK, the base currency, gives 1; other currencies take their latest rate on or before
        // the end date.
        Assert.Equal("(CASE WHEN Currency2.[Code]='NOK' THEN 1 ELSE (SELECT TOP 1 Rate FROM History WHERE RateDate <= '20240515' AND Symbol=Currency2.[Code] ORDER BY RateDate DESC) END)",
            parsed("HistoricCurrencyRate(«ReportEndDate»)"));
        // 15 May falls in the second quarter, so the last quarter ended on 31 March.
        Assert.Equal("'20240331'", parsed("«LastQuarterLastDate»"));
        Assert.Equal("'20240517'", parsed("«ThisWeekLastDate»"));       // the Friday of the week of Wednesday 15 May
        // From 1 December 2023 the last full quarter ended on 30 September.
        Assert.Equal("'20230930'", new SQLParser(null).ParseSQL(null, new ReportSettings { ReportEndDate = new DateTime(2023, 12, 1) }, "«LastQuarterLastDate»"));
        var yearEnd = new ReportSettings { ReportEndDate = new DateTime(2024, 12, 31) };
        Assert.Equal("'20241130' '20240930'", new SQLParser(null).ParseSQL(null, yearEnd, "«PreviousMonth» «PreviousQuarter»"));   // 31 December is a month end
        Assert.Equal("'20241209'", new SQLParser(null).ParseSQL(null, new ReportSettings { ReportEndDate = new DateTime(2024, 12, 15) }, "«ThisWeekFirstDate»"));   // a Sunday's week began on Monday 9th
    }

    [Fact]
    public void ParseSQL_InvestorOpenDateAndTheTWRsCriteriaAreLookedUpAndApplied()
    {
        using var run = new LibraryHarness("USE [Invest Service]\nGO\nUPDATE Address SET OpenDate = '20240105';");
        // Running R1 prepares the databases used by the direct parser calls below.
        run.Run("R1");
        var total = DatabaseHandler.Databases.TotalBase;

        // The open date is looked up in Address, not taken from the settings.
        Assert.Equal("'20240105'", total.SQLParse.ParseSQL(total, new ReportSettings(), "«InvestorOpenDate»"));
        // Address.ShortCode in the criteria is rewritten to Investor inside the GetTWR expansion.
        Assert.Contains("AND (Investor='INV1')", total.SQLParse.ParseSQL(total, new ReportSettings { SimpleCriteria = " AND Address.ShortCode='INV1'" },
            "GetTWR(Investor,Total,Transactions,'20240101','20241231',True,«SimpleCriteria»,x)"));
    }

    [Fact]
    public void ParseSQL_OptionRateRestFundUnitsAndBondSaleCurrencyRate_ExpandUnderTheirModules()
    {
        var settings = new ReportSettings { ReportEndDate = new DateTime(2024, 12, 31) };
        // HistoricOptionRate is expanded here with the derivatives module switched on.
        DatabaseHandler.AllowedModules.Derivat = true;
        try
        {
            // Options comes back bracketed in the output.
            Assert.Equal("SELECT (SELECT TOP 1 Rate FROM History WHERE RateDate <= '20241231' AND Symbol=[Options].OptionTicker ORDER BY RateDate DESC) FROM [Options]",
                new SQLParser(null).ParseSQL(null, settings, "SELECT HistoricOptionRate(«ReportEndDate») FROM Options"));
        }
        finally { DatabaseHandler.AllowedModules.Derivat = false; }
        // Keeps the current flags so the finally block can restore them.
        var (fund, bonds) = (DatabaseHandler.AllowedModules.Fund, DatabaseHandler.AllowedModules.Bonds);
        (DatabaseHandler.AllowedModules.Fund, DatabaseHandler.AllowedModules.Bonds) = (true, true);
        try
        {
            string rest = new SQLParser(null).ParseSQL(null, settings, "SELECT RestFundUnitsOnDate(«ReportEndDate»,Transactions) FROM Funds,Transactions");
            // The expansion filters Sales on the end date in two places.
            Assert.Equal(2, rest.Split("Sales.DealDate<='20241231'").Length - 1);
            // Success is judged only by the absence of Error text in the result.
            Assert.DoesNotContain("Error", new SQLParser(null).ParseSQL(null, settings, "SELECT HistoricBondSaleCurrRate(«ReportEndDate») FROM BondSale"));
        }
        finally { (DatabaseHandler.AllowedModules.Fund, DatabaseHandler.AllowedModules.Bonds) = (fund, bonds); }
    }
}
