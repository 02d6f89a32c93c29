/*
 * Runs single library jobs through the example program and checks what they print. The first test
 * sends unknown or empty inputs to seven jobs on one harness and expects each answer to be (null)
 * or zero items. The second follows an EQNR historic price from saving through reading, rating and
 * listing to deletion, then checks the History table.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>One test a library job, through the library example on the example's rows.</summary>
public class LibraryJobTests
{
    [Fact]
    public void Example_PrintsTheLibrarysAnswersToHarmlessMistakesAndGoesOn()
    {
        using var run = new LibraryHarness();

        // Run fails the test unless the job returns 0, so each line also checks that the job ended
        // normally after its mistake.
        Assert.Contains("GetMarket XNONE:\n  (null)\nUpdateMarket without MIC:", run.Run("S5", "XNONE", "Nothing"));
        Assert.Contains("GetFIRDSInstruments EUR on XOSL:\n  (0 items)", run.Run("X1", "2030-01-01", "2030-01-02", "E", "EUR", "XOSL"));
        Assert.Contains("GetPosition EQNR:\n  (null)", run.Run("PO1", "INV9", "2024-12-31"));
        Assert.Contains("GetCashFlowItem (the last interest payment):\n  (null)\nGetCurrentInterest:", run.Run("CF1", "NOR27", "2024-01-20"));
        Assert.Contains("GetTransactions INV9:\n  (null)", run.Run("F2", "FUND1", "INV9", "2024-12-31"));
        Assert.Contains("GetFeeModel :\n  (null)", run.Run("F3", ""));
        // The null answer for the sale must be the very last thing the job prints.
        Assert.EndsWith("GetTransaction sale:\n  (null)\n", run.Run("T2", "XYZ", "INV1", "2024-12-16", "100", "260", "60", "280"));
    }

    [Fact]
    public void H1_HistoricPrices_SavedReadRatedListedAndDeleted()
    {
        using var run = new LibraryHarness();
        string output = run.Run("H1", "EQNR", "2024-12-31", "272.4", "SEK");

        // A successful save prints an empty answer; saving the same price again, or saving without
        // a symbol, prints the library's message instead.
        Assert.Contains("SaveHistory:\n  \n", output);
        Assert.Contains("SaveHistory again:\n  Historic price exists!", output);
        Assert.Contains("SaveHistory without a symbol:\n  Missing Symbol!", output);
        Assert.Contains("GetHistory:\n  Symbol=EQNR, RateDate=2024-12-31, Rate=272.4", output);
        Assert.Contains("RateDate=2024-12-30, Rate=270.5", output);
        Assert.Contains("  (3 items)", output);
        Assert.Contains("GetHistoricRate EQNR:\n  272.4", output);
        Assert.Contains("GetHistoricRate SEK:\n  1.032", output);
        // Last rates of the instruments with a position only: AAPL, EQNR and NHY, not TEL.
        Assert.Matches(@"Last updated rates Stocks:\n  RateDate=2024-12-30, Rate=252.2, Symbol=AAPL.*\n  RateDate=2024-12-31, Rate=272.4, Symbol=EQNR.*\n  RateDate=2024-12-30, Rate=70.1, Symbol=NHY.*\n  \(3 rows\)", output);
        // TEL, which has no position, appears in the four-row list but not among the three
        // last-rated instruments.
        Assert.Contains("Symbol=TEL, Module=STOCKS", output);
        Assert.Contains("  (4 rows)", output);
        // DeleteHistory reports one row removed, and the query below checks that no EQNR row from
        // 2024-12-31 on is left.
        Assert.Contains("DeleteHistory:\n  1\nGetHistory after DeleteHistory:\n  (null)", output);
        Assert.Empty(run.Rows("History", "SELECT * FROM History WHERE Symbol = 'EQNR' AND RateDate >= '2024-12-31'"));
    }
}
