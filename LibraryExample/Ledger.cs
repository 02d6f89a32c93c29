// The library example's ledger jobs (B1-B3 of ../shared/JOBS.md): the caller's part only, each call's answer printed.
using BusinessBaseCore.Models;

namespace LibraryExample
{
    public static partial class Program
    {
        private static object Posting(GeneralLedger g) => new
        {
            g.Voucher, g.Transnumber, g.Date, g.TransType, g.TransTypeName, g.LedgerAccount, g.AccountName, g.Amount, g.CurrencyAmount,
            g.CurrencyCode, g.Symbol, g.IsSettlement, g.Status, g.TableType
        };

        private static void LedgerSetUp(string investor)
        {
            var booking = new BookingRepository();
            // Called twice in a row, so the second answer shows what a repeat run returns.
            Show("AddLedgerTransTypes", booking.AddLedgerTransTypes());
            Show("AddLedgerTransTypes again", booking.AddLedgerTransTypes());
            Show("GetLedgerTransTypes Stocks", booking.GetLedgerTransTypes(Modules.Stocks).Select(t => t.TransType + " " + t.EnglishName + " / " + t.NorwegianName));
            // Description of trans type 4 in the stock module.
            Show("GetTransTypeDescription Stocks 4", booking.GetTransTypeDescription(Modules.Stocks, 4));
            Show("GetLedgerAccounts", booking.GetLedgerAccounts().Select(a => new { a.LedgerAccount, a.TransType, a.Module, a.AccountName, a.Investor, a.CurrencyCode }));
            // The two account lookups differ only in currency and country, USD with United States
            // against NOK with Norway; the USD account is reused for GetAccountName.
            string account = booking.GetLedgerAccount(Modules.Stocks, investor, "P1", "BRK", 1, TransTypes.Buy, "USD", "", "", "United States");
            Show("GetLedgerAccount Stocks asset in USD", account);
            Show("GetLedgerAccount Stocks asset in NOK", booking.GetLedgerAccount(Modules.Stocks, investor, "P1", "BRK", 1, TransTypes.Buy, "NOK", "", "", "Norway"));
            Show("GetAccountName " + account, booking.GetAccountName(account));
            // Static calls: the same arguments twice and then investor INV2, to compare successive
            // vouchers and another investor's.
            Show("GetNextVoucher", BookingRepository.GetNextVoucher(Modules.Stocks, investor, ""));
            Show("GetNextVoucher", BookingRepository.GetNextVoucher(Modules.Stocks, investor, ""));
            Show("GetNextVoucher of another investor", BookingRepository.GetNextVoucher(Modules.Stocks, "INV2", ""));
            Show("GetRemovedText", booking.GetRemovedText());
        }

        private static async Task Book(string investor, DateTime fromDate, DateTime toDate, bool undo)
        {
            var booking = new BookingRepository();
            // Trans types are added first, and the answer is not printed.
            booking.AddLedgerTransTypes();
            var criteria = new Transactions { Investor = investor };
            // The extra criterion compares dates as yyyyMMdd text; for example, 2024-01-31 becomes
            // '20240131'.
            Show("GetVoucherCriteria", booking.GetVoucherCriteria(criteria, "GeneralLedger.Date>='" + fromDate.ToString("yyyyMMdd") + "'"));
            // The preview with the last flag false is both printed and handed, as a list, to
            // ExecuteBooking.
            var preview = await booking.GetBookingList(criteria, fromDate, toDate, false);
            Show("GetBookingList (preview)", preview.Select(Posting));
            Show("ExecuteBooking", await booking.ExecuteBooking(preview.ToList()));
            // Trades are reread sorted by Transnumber to show which vouchers they now carry.
            var trades = await new TransactionsRepository().GetTransactionsList(criteria, null, "Transnumber");
            Show("Trades with their vouchers", trades.Select(t => new { t.Transnumber, t.Symbol, t.GeneralLedgerVoucher, t.GeneralLedgerVoucher2 }));
            // Only the count of the second preview is printed, for the label's nothing-left check.
            Show("GetBookingList again (nothing left to book)", (await booking.GetBookingList(criteria, fromDate, toDate, false)).Count);
            if (!undo)
                return;
            // The first undo passes all flags false, and its ErrorMessage is read straight after;
            // the second sets only the second argument true.
            Show("UndoBooking without delete or change records", booking.UndoBooking("Investor='" + investor + "'", false, false, false));
            Show("ErrorMessage", booking.ErrorMessage);
            Show("UndoBooking", booking.UndoBooking("Investor='" + investor + "'", true, false, false));
            // Trades and the booking preview are read again after the undo, for comparison with
            // the prints above.
            trades = await new TransactionsRepository().GetTransactionsList(criteria, null, "Transnumber");
            Show("Trades after the undo", trades.Select(t => new { t.Transnumber, t.Symbol, t.GeneralLedgerVoucher, t.GeneralLedgerVoucher2 }));
            Show("GetBookingList after the undo", (await booking.GetBookingList(criteria, fromDate, toDate, false)).Count);
        }
    }
}
