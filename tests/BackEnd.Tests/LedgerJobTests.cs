/*
 * Runs the ledger jobs B1 to B3 of the library example through LibraryHarness, each test on its
 * own harness. It checks both the printed text and the rows left in the Ledger and Total
 * databases.
 */
using Xunit;

namespace BackEnd.Tests;

/// <summary>Ledger set-up, booking and its undo (B1-B3) on the example's trades: an EQNR buy and dividend, an AAPL buy and sale in USD, a bond buy and two cash deposits.</summary>
public class LedgerJobTests
{
    [Fact]
    public void B1_Booking_BalancedVouchersAndTradesMarked()
    {
        using var run = new LibraryHarness();
        string output = run.Run("B1", "INV1", "2024-01-01", "2024-12-31");

        // 16 trades are offered for booking before ExecuteBooking prints True; the match includes
        // the exact newline and two-space indent of each printed answer.
        Assert.Contains("  (16 items)\nExecuteBooking:\n  True", output);
        var vouchers = run.Rows("Ledger", "SELECT Text, Voucher, sum(Amount) Total, count(*) Lines FROM GeneralLedger GROUP BY Text, Voucher ORDER BY Text, Voucher");
        Assert.Equal(7, vouchers.Count);                                   // 2 cash deposits, 3 stock trades, a dividend, a bond buy
        // Each voucher must balance: its amounts sum to zero to six decimal places.
        Assert.All(vouchers, v => Assert.Equal(0.0, Convert.ToDouble(v["Total"]), 6));
        var sale = run.Rows("Ledger", "SELECT LedgerAccount, Amount FROM GeneralLedger WHERE Transnumber = 7 ORDER BY TransType");
        Assert.Equal(new[] { "1510", "8000", "8050", "1920" }, sale.Select(l => l["LedgerAccount"].ToString()));
        // The four lines balance: -9240 - 880 - 440 + 10560 = 0.
        Assert.Equal(new[] { -9240.0, -880.0, -440.0, 10560.0 }, sale.Select(l => Convert.ToDouble(l["Amount"])));   // cost at 10.5, profit 4 x 20 x 11, agio 880 x 0.5
        // Transactions 1 and 3 are expected under the same voucher 10000, and the voucher numbers
        // are compared as strings.
        Assert.Equal(new object[] { "10000", "10001", "10000", "10002" },
            run.Rows("Total", "SELECT GeneralLedgerVoucher FROM ProTransactions WHERE Transnumber IN (1, 2, 3, 7) ORDER BY Transnumber").Select(r => r["GeneralLedgerVoucher"]));
        // Once the trades are booked, a second GetBookingList offers none of them.
        Assert.Contains("GetBookingList again (nothing left to book):\n  0", output);
    }

    [Fact]
    public void B2_UndoBooking_RemovesTheRowsAndOpensTheTrades()
    {
        using var run = new LibraryHarness();
        string output = run.Run("B2", "INV1", "2024-01-01", "2024-12-31");

        Assert.Contains("One of the parameters deleteLedgerRecords and addChangeRecords has to be true!", output);
        Assert.Empty(run.Rows("Ledger", "SELECT * FROM GeneralLedger"));
        // An undone trade is marked open again with voucher "-1", and all 16 trades are offered
        // for booking again.
        Assert.All(run.Rows("Total", "SELECT GeneralLedgerVoucher FROM ProTransactions WHERE Transnumber IN (1, 2, 7)"), r => Assert.Equal("-1", r["GeneralLedgerVoucher"]));
        Assert.Contains("GetBookingList after the undo:\n  16", output);
    }

    [Fact]
    public void B3_LedgerSetUp_TransTypesAccountsAndVoucherNumbers()
    {
        using var run = new LibraryHarness();
        string output = run.Run("B3", "INV1");

        Assert.Equal(123, run.Rows("Ledger", "SELECT * FROM LedgerTransTypes").Count);       // added once, however often it runs
        Assert.Contains("GetTransTypeDescription Stocks 4:\n  Brokerage", output);
        Assert.Contains("GetLedgerAccount Stocks asset in USD:\n  1510\nGetLedgerAccount Stocks asset in NOK:\n  1500", output);
        Assert.Contains("GetAccountName 1510:\n  Shares in USD", output);
        // Voucher numbers count up per investor, 10000 and then 10001, while another investor
        // starts again at 10000.
        Assert.Contains("GetNextVoucher:\n  10000\nGetNextVoucher:\n  10001\nGetNextVoucher of another investor:\n  10000", output);
    }
}
