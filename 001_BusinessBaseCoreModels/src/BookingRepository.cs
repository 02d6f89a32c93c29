/*
 * Turns stored trading transactions into general-ledger voucher rows, saves them, and can also
 * reverse or delete booked rows. GetBookingList first reverses ledger rows whose transaction no
 * longer exists. It then takes each transaction in the date window and looks up a rule in the
 * table that InitiateBookingRules builds from module settings. From that rule it computes cost,
 * result, expense, currency and settlement amounts and emits one row per nonzero account type,
 * first for the trade and later for the payment. VoucherFromTransaction resolves each row's ledger
 * account and texts. When booking runs, SetVoucherNumbers draws numbers from GetNextVoucher's
 * counter table, ExecuteBooking saves the rows and stamps the numbers back onto the transactions,
 * and the instance flag voucherNumberSet links those two steps. UndoBooking rewrites the
 * transaction's voucher fields, and a '-'-prefixed value there makes the next run rebook the
 * transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using CommonUtilsCore;
using DatabaseDefinitionCore;
using DBConnectionCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Inherits CurrentUser, ErrorMessage and CreateConnection from BaseRepository. The constructor
    /// builds the rule table straight away, and that reads SettingsRepository.ModuleSetup for
    /// Stocks, Bonds and Money. Those module settings must therefore be loaded before an instance
    /// is created.
    /// </summary>
    public class BookingRepository : BaseRepository
    {
        /// <summary>
        /// These two fields are static but are assigned in the instance constructor. Each new
        /// BookingRepository therefore replaces the repositories that every instance uses.
        /// </summary>
        private static IInstrumentsRepository instRep;
        private static ITransactionsRepository transRep;
        /// <summary>
        /// SetVoucherNumbers sets this flag and GetBookingList clears it near its end.
        /// ExecuteBooking checks it so that a list numbered moments earlier does not draw a second
        /// set of numbers from the counter table.
        /// </summary>
        private bool voucherNumberSet;
        /// <summary>
        /// GetBookingList searches this rule table by the key (Module, Type, TransType). Each flag
        /// decides whether one of the account-type lines in the booking loop can produce a row for
        /// a matching transaction.
        /// </summary>
        private List<BookingRuleTransaction> bookingRulesTransaction = new List<BookingRuleTransaction>();
        private List<BookingRulePosition> bookingRulesPosition = new List<BookingRulePosition>();

        /// <summary>
        /// The repositories are created before the rules are built. GetBookingList fetches
        /// transactions through transRep and SetVoucherNumbers resolves instrument modules through
        /// instRep.
        /// </summary>
        public BookingRepository()
        {
            transRep = new TransactionsRepository();
            instRep = new InstrumentsRepository();
            InitiateBookingRules();
        }

        /// <summary>
        /// Rebuilds eleven rules: six for Stocks, three for Bonds and two for Money. Clear stops
        /// repeated calls from stacking copies. Every settings-driven flag reads the module's
        /// ModuleSetup entry at the moment of the call, so a change in settings takes effect the
        /// next time GetBookingList runs.
        /// </summary>
        private void InitiateBookingRules()
        {
            bookingRulesTransaction.Clear();
            var br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Buy;
            br.TransType = TransTypes.Buy;
            br.BookCostValue = true;
            br.BookRealizedProfit = false;
            br.BookRealizedLoss = false;
            // When ExcludeExpenses is set, BookExpenses is false. GetBookingList then writes no
            // separate expense line (type 4) and adds the buy-side expense into the cost value on
            // type 1 instead.
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeExpenses;
            br.BookRealizedAgio = false;
            br.BookRealizedDisagio = false;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = false;
            br.BookBalance = false;
            // BookingWithPayment picks one of two mutually exclusive paths. When off, the trade is
            // booked straight against bank (type 9). When on, the trade is booked to liabilities
            // or receivables (types 10 and 11), and that entry is cleared against bank once the
            // payment phase runs.
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            // Receivable lines need both BookingWithPayment and SplitReceivableAndLiabilities.
            // Without the split, a positive amount that would have gone to type 11 is posted on
            // account type 10.
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = false;
            br.BookFee = false;
            // Agio settlement covers the currency difference between the trade-date rate and the
            // pay-date rate. It is booked unless ExcludeAgio is set. The disagio side gets its own
            // account only when SplitProfitLoss is also on.
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            // This rule carries the same flags as the plain stock buy but is keyed on the
            // UpDownWriting corporate action. A transaction with that TransType and Type Buy is
            // therefore booked like a purchase.
            br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Buy;
            br.TransType = CorporateActionType.UpDownWriting;
            br.BookCostValue = true;
            br.BookRealizedProfit = false;
            br.BookRealizedLoss = false;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeExpenses;
            br.BookRealizedAgio = false;
            br.BookRealizedDisagio = false;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = false;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = false;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Sale;
            br.TransType = TransTypes.Sale;
            br.BookCostValue = true;
            br.BookRealizedProfit = true;
            // On stock sales, realized profit is switched on regardless of settings.
            // SplitProfitLoss only decides whether a positive result at index 3 stays on the loss
            // account (type 3) or falls back to the profit account (type 2).
            br.BookRealizedLoss = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeExpenses;
            br.BookRealizedAgio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookRealizedDisagio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = false;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            // Sales book withholding tax. Type 12 receives the negated Number times
            // WithHoldingTax, converted at the current currency rate.
            br.BookWithholdingTax = true;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Sale;
            // This rule repeats the stock sale flags for the UpDownWriting corporate action on the
            // sale side.
            br.TransType = CorporateActionType.UpDownWriting;
            br.BookCostValue = true;

            br.BookRealizedProfit = true;
            br.BookRealizedLoss = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeExpenses;
            br.BookRealizedAgio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookRealizedDisagio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = false;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Sale;
            // For Payback, cost value, result, expense, agio and withholding lines are all off.
            // Only the bank, liability/receivable and settlement flags can produce rows for such a
            // transaction.
            br.TransType = CorporateActionType.Payback;
            br.BookCostValue = false;

            br.BookRealizedProfit = false;
            br.BookRealizedLoss = false;
            br.BookExpenses = false;
            br.BookRealizedAgio = false;
            br.BookRealizedDisagio = false;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = false;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = false;
            br.BookFee = true;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Stocks;
            br.Type = TransTypes.Sale;
            // The stock dividend rule sets only the flags it needs. Cost value, realized profit
            // and loss, realized agio, interest paid, balance and fee keep whatever
            // BookingRuleTransaction initializes them to.
            br.TransType = TransTypes.Dividend;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeExpenses;
            br.BookDividendAndCoupon = true;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);

            br = new BookingRuleTransaction();
            br.Module = Modules.Bonds;
            br.Type = TransTypes.Buy;
            br.TransType = TransTypes.Buy;
            br.BookCostValue = true;
            br.BookRealizedProfit = false;
            br.BookRealizedLoss = false;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeExpenses;
            br.BookRealizedAgio = false;
            br.BookRealizedDisagio = false;
            br.BookDividendAndCoupon = false;
            // Bond buys set BookInterestPaid. Because BookDividendAndCoupon is false here, index 7
            // books the transaction's InterestPay, signed by buy or sale, instead of a coupon
            // amount.
            br.BookInterestPaid = true;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = false;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Bonds;
            br.Type = TransTypes.Sale;
            br.TransType = TransTypes.Sale;
            br.BookCostValue = true;
            br.BookRealizedProfit = true;
            br.BookRealizedLoss = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitProfitLoss;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeExpenses;
            br.BookRealizedAgio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio;
            br.BookRealizedDisagio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitProfitLoss;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = true;
            br.BookBalance = false;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Bonds;
            br.Type = TransTypes.Sale;
            // The bond interest rule mirrors the stock dividend rule. It sets only income,
            // withholding, payment and settlement flags, and the rest keep their initialized
            // values.
            br.TransType = TransTypes.Interest;
            br.BookExpenses = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeExpenses;
            br.BookDividendAndCoupon = true;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);

            br = new BookingRuleTransaction();
            br.Module = Modules.Money;
            // The Money rules are keyed on Type Deposits, with TransType Manual or CurrHedge. They
            // book no cost value but do book the balance line (type 8), and they book expenses
            // regardless of ExcludeExpenses.
            br.Type = TransTypes.Deposits;
            br.TransType = TransTypes.Manual;
            br.BookCostValue = false;
            br.BookRealizedProfit = true;
            br.BookRealizedLoss = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;
            br.BookExpenses = true;
            br.BookRealizedAgio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio;
            br.BookRealizedDisagio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = true;
            br.BookBalance = true;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
            br = new BookingRuleTransaction();
            br.Module = Modules.Money;
            br.Type = TransTypes.Deposits;
            br.TransType = TransTypes.CurrHedge;
            br.BookCostValue = false;

            br.BookRealizedProfit = true;
            br.BookRealizedLoss = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;
            br.BookExpenses = true;
            br.BookRealizedAgio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio;
            br.BookRealizedDisagio = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;
            br.BookDividendAndCoupon = false;
            br.BookInterestPaid = true;
            br.BookBalance = true;
            br.BookBankDirect = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment;
            br.BookLiabilities = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment;
            br.BookReceivable = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitReceivableAndLiabilities;
            br.BookWithholdingTax = true;
            br.BookFee = false;
            br.BookAgioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio;
            br.BookDisagioSettlement = !SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].ExcludeAgio & SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].SplitProfitLoss;

            bookingRulesTransaction.Add(br);
        }

        /// <summary>
        /// Returns the candidate ledger rows for the window: reversals of rows whose transaction is
        /// gone, reversals of rows being rebooked, and new trade and payment rows. Nothing is
        /// written unless executeBooking is true; in that case the rows are numbered and saved
        /// before the list is returned. addRoundingVoucher adds a type-99 row for any transaction
        /// whose base amounts do not sum to zero.
        /// </summary>
        public async Task<IList<GeneralLedger>> GetBookingList(Transactions transactionCriteria, DateTime fromDate, DateTime toDate, bool addRoundingVoucher, bool executeBooking = false)
        {
            // The rules are rebuilt here so that the module settings current at call time apply to
            // this run, not those captured by the constructor.
            InitiateBookingRules();
            List<GeneralLedger> voucherList = new List<GeneralLedger>();

            // Validate dates
            if (fromDate.Year < 1980)
            {
                // A start year before 1980, which includes DateTime.MinValue for an unset
                // argument, is replaced by a fixed early start date. This effectively removes the
                // lower bound.
                fromDate = new DateTime(1990, 1, 1);
            }

            if (toDate.Year < 1980)
            {
                // An unset or implausible end date becomes today's date, without a time part.
                toDate = DateTime.Now.Date;
            }

            // Check GeneralLedger
            List<GeneralLedger> glList = new List<GeneralLedger>();
            string criteria = string.Format("GeneralLedger.Date>={0} AND GeneralLedger.Date<={1}", Parse.ParseToDatabaseDate(fromDate), Parse.ParseToDatabaseDate(toDate));
            // Rows that already carry the removed marker in either language are excluded. This
            // keeps reversal rows from being reversed again on a later run.
            criteria += " AND Status NOT Like '%(fjernet)%' AND Status NOT Like '%(removed)%'";

            // Reverse ledger records whose transactions no longer exist
            string voucherCriteria = GetVoucherCriteria(transactionCriteria, criteria);
            // When a ledger row has no stored TableType, the CASE derives one from the first digit
            // of Transnumber. Broker='DIVIDEND' separates dividends and interest from ordinary
            // sales. Rows whose Text is the Money module's tag are kept out of the stock
            // categories and fall through to Deposits.
            string sqlText = "SELECT (CASE WHEN NOT GeneralLedger.TableType IS NULL THEN GeneralLedger.TableType WHEN Transnumber Like '1%' AND [Text]<>'GARROFEN-MONEY' THEN 'StockBuy' WHEN Transnumber Like '2%' AND Broker<>'DIVIDEND' AND [Text]<>'GARROFEN-MONEY' THEN 'StockSale' WHEN Transnumber Like '2%' AND Broker='DIVIDEND' AND [Text]<>'GARROFEN-MONEY' THEN 'Dividend' WHEN Transnumber Like '3%' THEN 'BondBuy' WHEN Transnumber Like '4%' AND Broker<>'DIVIDEND' THEN 'BondSale' WHEN Transnumber Like '4%' AND Broker='DIVIDEND' THEN 'Interest' WHEN Transnumber Like '5%' THEN 'OptionDeals' WHEN Transnumber Like '6%' THEN 'Forex' WHEN Transnumber Like '7%' THEN 'ShareholderTrans' WHEN Transnumber Like '8%' THEN 'FundTrans' ELSE 'Deposits' END) TableType,* FROM GeneralLedger";
            sqlText += " WHERE " + voucherCriteria;
            // The correlated NOT IN keeps only ledger rows whose Transnumber no longer exists in
            // ProTransactions, that is, bookings of deleted transactions.
            sqlText += " AND Transnumber NOT IN (SELECT Transnumber FROM ProTransactions PT WHERE PT.Transnumber=GeneralLedger.Transnumber)";
            sqlText += " ORDER BY Transnumber,Voucher,TransType";

            List<GeneralLedger> deletedList = DatabaseHandler.Databases.TotalBase.CreateListFromDatabaseTable<GeneralLedger>(sqlText);
            foreach (GeneralLedger gl in deletedList)
            {
                // Each orphaned row is negated and marked removed and ' Deleted'. Saving the list
                // then posts an offsetting entry and leaves the original row in place.
                gl.Amount = -gl.Amount;
                gl.CurrencyAmount = -gl.CurrencyAmount;
                if (!gl.Status.Contains(" (fjernet)") & !gl.Status.Contains(" (removed)"))
                {
                    gl.Status = gl.Status + " " + GetRemovedText("");
                }
                if (!gl.TableType.Contains("Deleted"))
                {
                    gl.TableType = gl.TableType + " Deleted";
                }
                voucherList.Add(gl);
            }

            // Get list of transactions
            string addModules = "";
            // For modules booked with payment, the query also fetches transactions whose trade
            // side is already booked but whose payment side is still open. Such a transaction has
            // a null or '-'-prefixed GeneralLedgerVoucher2 and a nonzero Paid value.
            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Stocks)].BookingWithPayment)
            {
                addModules += "Module='Stocks' AND (GeneralLedgerVoucher2 IS NULL OR GeneralLedgerVoucher2 LIKE '-%') AND NOT Paid IS NULL AND Paid<>0 OR ";
            }
            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Bonds)].BookingWithPayment)
            {
                addModules += "Module='Bonds' AND (GeneralLedgerVoucher2 IS NULL OR GeneralLedgerVoucher2 LIKE '-%') AND NOT Paid IS NULL AND Paid<>0 OR ";
            }
            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Money)].BookingWithPayment)
            {
                addModules += "Module='Money' AND (GeneralLedgerVoucher2 IS NULL OR GeneralLedgerVoucher2 LIKE '-%') AND NOT Paid IS NULL AND Paid<>0 OR ";
            }
            if (SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(Modules.Fund)].BookingWithPayment)
            {
                addModules += "Module='Fund' AND (GeneralLedgerVoucher2 IS NULL OR GeneralLedgerVoucher2 LIKE '-%') AND NOT Paid IS NULL AND Paid<>0 OR ";
            }
            if (!string.IsNullOrEmpty(addModules))
            {
                // The trailing four-character ' OR ' is cut off and the clauses are wrapped so
                // they extend the unbooked test below. Example: with only Stocks enabled the
                // result is " OR (Module='Stocks' AND ... AND Paid<>0)".
                addModules = Parse.LeftBut(addModules, 4);
                addModules = " OR (" + addModules + ")";
            }

            // Selects transactions that are paid, or if unpaid traded, on or after fromDate and
            // traded on or before toDate. A transaction also needs one of three states: its trade
            // side unbooked, its voucher marked for rebooking with '-', or a match on a payment
            // clause above.
            criteria = string.Format("COALESCE(Transactions.PayDate,Transactions.TradeDate)>={0} AND Transactions.TradeDate<={1} And ((GeneralLedgerVoucher IS NULL OR GeneralLedgerVoucher LIKE '-%'){2})",
                                      Parse.ParseToDatabaseDate(fromDate), Parse.ParseToDatabaseDate(toDate), addModules);
            var transList = await transRep.GetTransactionsList(transactionCriteria, criteria, "Transnumber");

            // Rows are appended to voucherList one transaction at a time. Each transaction's rows
            // therefore stay adjacent, which the grouping in SetVoucherNumbers depends on.
            foreach (Transactions trans in transList)
            {
                GeneralLedger gl = new GeneralLedger();
                //  - Every transaction has to be loaded to create voucher records
                BookingRuleTransaction br = bookingRulesTransaction.Where(r => r.Module == trans.Module).Where(r => r.Type == trans.Type).Where(r => r.TransType == trans.TransType).FirstOrDefault();
                if (br != null)
                {
                    decimal amount = 0;
                    decimal amountTranse = 0;

                    // Total cost value
                    if (trans.Module == Modules.Bonds)
                    {
                        // Rate to decimal
                        trans.Rate = (trans.Rate ?? 0) / 100;
                        // Bond prices are divided by 100 so that Number times rate gives an
                        // amount. Example: Number 1000 at Rate 98.5 becomes 1000 × 0.985 = 985.
                        // The Transactions object itself is changed.
                        trans.RateBuy = (trans.RateBuy ?? 0) / 100;
                        trans.AverageRate = (trans.AverageRate ?? 0) / 100;
                    }

                    // These are starting values only. Both branches below assign rate and
                    // currencyRate again before anything reads them.
                    decimal rate = trans.Rate ?? 0;
                    decimal currencyRate = trans.CurrencyRate ?? 1;
                    decimal expense = 0;
                    decimal expenseTransaction = 0;
                    decimal amountNoExpense = 0;
                    decimal amountBase = 0;
                    decimal transAmountBase = 0;
                    decimal expenseBase = 0;
                    decimal amountTranseNoExpense = 0;
                    decimal total = 0;
                    decimal position = 0;
                    decimal positionBase = 0;
                    decimal fees = 0;
                    decimal realizedAmount = 0;
                    decimal realizedValue = 0;
                    decimal brokerageAmount = 0;
                    decimal brokerageValue = 0;
                    decimal withholdingtax = 0;
                    decimal withholdingtaxAmount = 0;
                    // Total dealing

                    int buyOrSale = 1;
                    // buyOrSale is -1 for sales and 1 otherwise. It signs InterestPay and the
                    // expense adjustments made when expenses are not booked separately.
                    if (trans.Type == TransTypes.Sale)
                    {
                        buyOrSale = -1;
                    }

                    // With average booking, the cost rate is the first nonzero value among
                    // AverageRate, RateBuy and Rate, and the currency rate follows the same order.
                    // The expense falls back from AverageExpenses to ExpensesBuy and then to zero;
                    // this branch does not use the transaction's own Expenses.
                    if (trans.AverageBooking)
                    {
                        if ((trans.AverageRate ?? 0) != 0)
                        {
                            rate = (decimal)trans.AverageRate;
                        }
                        else if ((trans.RateBuy ?? 0) != 0)
                        {
                            rate = (decimal)trans.RateBuy;
                        }
                        else
                        {
                            rate = trans.Rate ?? 0;
                        }

                        if ((trans.AverageCurrencyRate ?? 0) != 0)
                        {
                            currencyRate = (decimal)trans.AverageCurrencyRate;
                        }
                        else if ((trans.CurrencyRateBuy ?? 0) != 0)
                        {
                            currencyRate = (decimal)trans.CurrencyRateBuy;
                        }
                        else
                        {
                            currencyRate = trans.CurrencyRate ?? 0;
                        }

                        if (trans.AverageExpenses != null && trans.AverageExpenses != 0)
                        {
                            expense = trans.AverageExpenses ?? 0;
                        }
                        else if (trans.ExpensesBuy != null && trans.ExpensesBuy != 0)
                        {
                            expense = trans.ExpensesBuy ?? 0;
                        }
                        else
                        {
                            expense = 0;
                        }

                        // amountNoExpense is the cost value in trade currency and transAmountBase
                        // is the same value converted at the chosen currency rate. Example: Number
                        // 100 at rate 10 gives 1000; at currency rate 9.5 with CurrencyDivide 1,
                        // the base amount is 9500.
                        amountNoExpense = (trans.Number ?? 0) * rate;
                        transAmountBase = amountNoExpense * currencyRate / trans.CurrencyDivide;

                        // For now amountTranseNoExpense holds the cost-side expense in trade
                        // currency. The fees step reads it before the booking loop reuses the
                        // variable for each line.
                        amountTranseNoExpense = expense;
                        amountTranse = expense * currencyRate / trans.CurrencyDivide;
                    }
                    else
                    {
                        // Without average booking, the buy-side rate, currency rate and expense
                        // are used when they are nonzero. Otherwise the current Rate and
                        // CurrencyRate are used, with zero expense.
                        if ((trans.RateBuy ?? 0) != 0)
                        {
                            rate = (decimal)trans.RateBuy;
                        }
                        else
                        {
                            rate = trans.Rate ?? 0;
                        }

                        if ((trans.CurrencyRateBuy ?? 0) != 0)
                        {
                            currencyRate = (decimal)trans.CurrencyRateBuy;
                        }
                        else
                        {
                            currencyRate = trans.CurrencyRate ?? 0;
                        }

                        if (trans.ExpensesBuy != null && trans.ExpensesBuy != 0)
                        {
                            expense = trans.ExpensesBuy ?? 0;
                        }
                        else
                        {
                            expense = 0;
                        }

                        amountNoExpense = (trans.Number ?? 0) * rate;
                        transAmountBase = amountNoExpense * currencyRate / trans.CurrencyDivide;

                        amountTranseNoExpense = expense;
                        amountTranse = expense * currencyRate / trans.CurrencyDivide;
                    }

                    // For dividends and interest, the income is Number times Rate, converted at
                    // the current currency rate. If Number or Rate is null, the product is null
                    // and the result becomes zero.
                    if (trans.TransType == TransTypes.Dividend | trans.TransType == TransTypes.Interest)
                    {
                        brokerageValue = trans.Number * trans.Rate ?? 0;
                        brokerageAmount = brokerageValue * (trans.CurrencyRate ?? 0) / trans.CurrencyDivide;
                    }

                    // Ordinary dealing - broker return
                    expenseTransaction = trans.Expenses ?? 0;
                    // These are current-side values. expenseTransaction is this transaction's own
                    // Expenses and realizedAmount is InterestPay signed by buyOrSale. Both are
                    // converted at the trade-date CurrencyRate, not at the cost-side rate.
                    expenseBase = expenseTransaction * (trans.CurrencyRate ?? 0) / trans.CurrencyDivide;
                    realizedAmount = (trans.InterestPay ?? 0) * buyOrSale;
                    realizedValue = (realizedAmount) * (trans.CurrencyRate ?? 0) / trans.CurrencyDivide;

                    withholdingtax = trans.WithHoldingTax ?? 0;
                    // Withholding tax is stored per unit, so the amount is Number times the
                    // per-unit tax. Example: 100 units at 0.5 give 50.
                    withholdingtaxAmount = (trans.Number ?? 0) * withholdingtax;

                    // total is the settlement amount in trade currency: Number × (Rate −
                    // WithHoldingTax), plus Expenses, plus the signed InterestPay. Example: Number
                    // 100, Rate 12, tax 0, Expenses 5 and no interest give 1205.
                    total = (trans.Number ?? 0) * ((trans.Rate ?? 0) - (trans.WithHoldingTax ?? 0));
                    total = total + expenseTransaction;
                    total = total + realizedAmount;
                    // amountPayment converts total at the trade-date CurrencyRate.
                    // amountSettlement uses PayCurrencyRate when one is set. Their difference is
                    // what the payment phase books as settlement agio or disagio.
                    decimal amountPayment = total * (trans.CurrencyRate ?? 0) / trans.CurrencyDivide;
                    decimal amountSettlement = total * (trans.PayCurrencyRate ?? trans.CurrencyRate ?? 0) / trans.CurrencyDivide;

                    // position compares the current total, without interest, against the cost
                    // value, and the expense is added back when it is booked on its own line.
                    // Example: Number -100, Rate 12, cost rate 10, Expenses 5, expenses booked.
                    // total is -1195 and amountNoExpense is -1000, so position is 195 + 5 = 200,
                    // and the loop posts -200.
                    position = -(total - amountNoExpense - realizedAmount);
                    if (br.BookExpenses)
                    {
                        position = position + expenseTransaction;
                    }
                    // positionBase is the same figure in base currency. Because amountPayment uses
                    // the current currency rate and transAmountBase the cost-side rate, it still
                    // contains the currency effect that the fees step may move out.
                    positionBase = -(amountPayment - transAmountBase - realizedValue);
                    if (br.BookExpenses)
                    {
                        positionBase = positionBase + expenseBase;
                    }

                    // Dividends and interest carry no position, so they produce no profit or loss
                    // rows on types 2 and 3.
                    if (trans.TransType == TransTypes.Interest | trans.TransType == TransTypes.Dividend)
                    {
                        position = 0;
                        positionBase = 0;
                    }

                    // fees is the currency effect on the cost: the cost, plus the signed expense
                    // when expenses are not booked separately, times the current rate minus the
                    // cost rate, negated. Example: cost 1000, rate 10 then 10.5, CurrencyDivide 1
                    // gives -500. positionBase then rises by 500 when agio is booked; otherwise
                    // fees is reset to zero.
                    fees = -amountNoExpense;
                    if (!br.BookExpenses)
                    {
                        fees = fees - amountTranseNoExpense * buyOrSale;
                    }
                    fees = fees * ((trans.CurrencyRate ?? 0) - currencyRate) / trans.CurrencyDivide;
                    if (br.BookRealizedAgio)
                    {
                        positionBase = positionBase - fees;
                    }
                    else
                    {
                        fees = 0;
                    }

                    // This value is used only by the withholding-tax line, where it carries the
                    // trade-currency amount into the base conversion.
                    decimal transactionAmount = 0;

                    // If voucher has been added in GeneralLedger, add corresponding voucher records in return.
                    if (trans.TradeDate >= fromDate)
                    {
                        // UndoBooking writes -1 when no earlier voucher remains. A '-'-prefixed
                        // value is therefore rebooked just like an empty one.
                        if ((trans.GeneralLedgerVoucher ?? "") == "" | (trans.GeneralLedgerVoucher ?? "").StartsWith("-"))
                        {
                            // Create correction records for removed posts
                            if (((trans.GeneralLedgerVoucher ?? "").StartsWith("-")) | ((trans.GeneralLedgerVoucher2 ?? "").StartsWith("-")))
                            {
                                glList = new List<GeneralLedger>();
                                criteria = "Transnumber=" + trans.Transnumber.ToString();
                                criteria += " AND Status NOT Like '%(fjernet)%' AND Status NOT Like '%(removed)%'";
                                if (!((trans.GeneralLedgerVoucher2 ?? "").StartsWith("-") | ((trans.GeneralLedgerVoucher2 ?? "").StartsWith("-"))))
                                {
                                    if ((trans.GeneralLedgerVoucher ?? "").StartsWith("-"))
                                    {
                                        // '~' is a placeholder. The next step either replaces it
                                        // with the settlement clause, so that payment rows are
                                        // reversed too, or removes it.
                                        criteria += " AND (IsSettlement=0 OR IsSettlement IS NULL ~)";
                                    }
                                    if ((trans.GeneralLedgerVoucher2 ?? "").StartsWith("-"))
                                    {
                                        criteria = criteria.Replace("~", " OR IsSettlement=1 OR Status Like 'Oppgjør%' OR Status Like 'Settlement%'");
                                    }
                                    else
                                    {
                                        criteria = criteria.Replace("~", "");
                                    }
                                }

                                sqlText = "SELECT (CASE WHEN NOT GeneralLedger.TableType IS NULL THEN GeneralLedger.TableType WHEN Transnumber Like '1%' AND [Text]<>'GARROFEN-MONEY' THEN 'StockBuy' WHEN Transnumber Like '2%' AND Broker<>'DIVIDEND' AND [Text]<>'GARROFEN-MONEY' THEN 'StockSale' WHEN Transnumber Like '2%' AND Broker='DIVIDEND' AND [Text]<>'GARROFEN-MONEY' THEN 'Dividend' WHEN Transnumber Like '3%' THEN 'BondBuy' WHEN Transnumber Like '4%' AND Broker<>'DIVIDEND' THEN 'BondSale' WHEN Transnumber Like '4%' AND Broker='DIVIDEND' THEN 'Interest' WHEN Transnumber Like '5%' THEN 'OptionDeals' WHEN Transnumber Like '6%' THEN 'Forex' WHEN Transnumber Like '7%' THEN 'ShareholderTrans' WHEN Transnumber Like '8%' THEN 'FundTrans' ELSE 'Deposits' END) TableType,* FROM GeneralLedger";
                                sqlText += " WHERE " + criteria;
                                sqlText += " ORDER BY Transnumber,Voucher,TransType";
                                // Reversed rows also get a negated voucher number and a ' Changed'
                                // TableType. SetVoucherNumbers gives them real numbers if the list
                                // is executed.
                                deletedList = DatabaseHandler.Databases.LedgerBase.CreateListFromDatabaseTable<GeneralLedger>(sqlText);
                                foreach (GeneralLedger gl1 in deletedList)
                                {
                                    gl1.Amount = -gl1.Amount;
                                    gl1.Voucher = -gl1.Voucher;
                                    gl1.CurrencyAmount = -gl1.CurrencyAmount;
                                    if (!gl1.Status.Contains(" (fjernet)") & !gl1.Status.Contains(" (removed)"))
                                        gl1.Status += " " + GetRemovedText("");
                                    if (!gl1.TableType.Contains("Changed"))
                                        gl1.TableType = gl1.TableType + " Changed";
                                    voucherList.Add(gl1);
                                }

                            }

                            // Check new records
                            for (int index = 1, loopTo = 16; index <= loopTo; index++)
                            {
                                // index doubles as the ledger account type passed to
                                // VoucherFromTransaction; the numbers match those
                                // AddLedgerTransTypes registers. transType differs from index only
                                // when a paired line falls back to its partner's account. Indexes
                                // 13 and 14 match no branch, so they emit nothing.
                                int transType = index;
                                // Both amounts are reset for each index so that a branch that does
                                // not apply leaves nothing to emit.
                                amountTranseNoExpense = 0;
                                amountBase = 0;
                                // Cost value goes to type 1. When expenses are not booked on their
                                // own, the buy-side expense, signed by buyOrSale, is included here
                                // in both currencies.
                                if (index == 1 && br.BookCostValue)
                                {
                                    amountTranseNoExpense = amountNoExpense;
                                    if (!br.BookExpenses)
                                    {
                                        amountTranseNoExpense = amountTranseNoExpense + expense * buyOrSale;
                                    }

                                    amountBase = transAmountBase;
                                    if (!br.BookExpenses)
                                    {
                                        amountBase = amountBase + amountTranse * buyOrSale;
                                    }
                                }
                                // Profit/Loss
                                else if ((index == 2 | index == 3) && br.BookRealizedProfit)
                                {
                                    // Types 2 and 3 split one result by sign: type 2 keeps values
                                    // at or below zero and type 3 keeps values at or above zero,
                                    // each currency clamped on its own sign. Example: -200 stays
                                    // on type 2 and is zeroed on type 3. +200 lands on type 3, or
                                    // on account 2 when BookRealizedLoss is off.
                                    amountTranseNoExpense = -position;
                                    amountBase = -positionBase;
                                    if (index == 3)
                                    {
                                        if (!br.BookRealizedLoss && amountBase > 0)
                                        {
                                            transType = 2;
                                        }
                                    }
                                    if ((index == 2 && amountBase > 0) | (index == 3 && amountBase < 0))
                                    {
                                        amountBase = 0;
                                    }
                                    if ((index == 2 && amountTranseNoExpense > 0) | (index == 3 && amountTranseNoExpense < 0))
                                    {
                                        amountTranseNoExpense = 0;
                                    }
                                }
                                // Expenses - Broker
                                else if (index == 4 && br.BookExpenses)
                                {
                                    // When expenses are booked on their own, the transaction's own
                                    // Expenses go to type 4, converted at the current currency
                                    // rate.
                                    amountTranseNoExpense = expenseTransaction;
                                    amountBase = expenseBase;
                                }
                                // Agio/Disagio - In money
                                else if (index == 5 | index == 6)
                                {
                                    if (br.BookRealizedAgio)
                                    {
                                        // This line recomputes the currency effect on the cost
                                        // with the opposite sign to fees and splits it between
                                        // types 5 and 6, the same way types 2 and 3 are split.
                                        // Continuing the fees example, +500 is zeroed on type 5
                                        // and kept on type 6. The fallback to account 5 depends on
                                        // BookRealizedLoss.
                                        amountBase = amountNoExpense;
                                        if (!br.BookExpenses)
                                        {
                                            amountBase = amountBase + expense * buyOrSale;
                                        }
                                        amountBase = amountBase * ((trans.CurrencyRate ?? 0) - currencyRate) / trans.CurrencyDivide;

                                        amountTranseNoExpense = 0;
                                        if (index == 6 && !br.BookRealizedLoss && amountBase > 0)
                                        {
                                            transType = 5;
                                        }
                                        if ((index == 5 && amountBase > 0) | (index == 6 && amountBase < 0))
                                        {
                                            amountBase = 0;
                                        }
                                        if ((index == 5 && amountTranseNoExpense > 0) | (index == 6 && amountTranseNoExpense < 0))
                                        {
                                            amountTranseNoExpense = 0;
                                        }
                                    }
                                }
                                // Dividend/Coupon
                                else if (index == 7)
                                {
                                    // Dividend or coupon income takes priority on type 7.
                                    // Otherwise, for rules that book interest paid, such as bond
                                    // trades and Money, type 7 gets the signed InterestPay.
                                    if (br.BookDividendAndCoupon)
                                    {
                                        amountTranseNoExpense = brokerageValue;
                                        amountBase = brokerageAmount;
                                    }
                                    else if (br.BookInterestPaid)
                                    {
                                        amountTranseNoExpense = realizedAmount;
                                        amountBase = realizedValue;
                                    }
                                }
                                // Balance
                                else if (index == 8 && br.BookBalance)
                                {
                                    // The Money balance line books the full total in trade
                                    // currency. Its base amount is reduced by fees, which is
                                    // nonzero only when realized agio is booked.
                                    amountTranseNoExpense = total;
                                    amountBase = amountPayment - fees;
                                }
                                // Bank Direkt
                                else if (index == 9 && br.BookBankDirect)
                                {
                                    // Booking straight against bank at trade time posts the
                                    // negated total at the trade-date currency rate. The payment
                                    // phase then skips its own bank line for this rule.
                                    amountTranseNoExpense = -total;
                                    amountBase = -amountPayment;
                                }
                                // Liabilities-Receivable
                                else if (index == 10 | index == 11)
                                {
                                    // When booked with payment, the negated total goes to
                                    // liabilities at trade time, split by sign between types 10
                                    // and 11. A positive amount falls back to account 10 unless
                                    // receivables are split out.
                                    if (br.BookLiabilities && !br.BookBankDirect)
                                    {
                                        amountTranseNoExpense = -total;
                                        amountBase = -amountPayment;
                                        if (index == 11 && !br.BookReceivable && amountBase > 0)
                                        {
                                            transType = 10;
                                        }
                                        if ((index == 10 && amountBase > 0) | (index == 11 && amountBase < 0))
                                        {
                                            amountBase = 0;
                                        }
                                        if ((index == 10 && amountTranseNoExpense > 0) | (index == 11 && amountTranseNoExpense < 0))
                                        {
                                            amountTranseNoExpense = 0;
                                        }
                                    }
                                }
                                // Withholding Tax
                                else if (index == 12 && br.BookWithholdingTax)
                                {
                                    // Withholding tax is posted negated and converted at the
                                    // current currency rate. Example: 50 in trade currency at rate
                                    // 10 gives -50 and -500.
                                    amountTranseNoExpense = -withholdingtaxAmount;
                                    transactionAmount = amountTranseNoExpense;
                                    amountBase = (trans.CurrencyRate ?? 0) * transactionAmount / trans.CurrencyDivide;
                                }
                                // Settlement
                                else if (index == 15 | index == 16)
                                {
                                    // Trade-time settlement agio follows the same sign split as
                                    // the other pairs. Type 16 falls back to account 15 when
                                    // BookDisagioSettlement is off.
                                    if (br.BookAgioSettlement)
                                    {
                                        decimal withholdingMarket = total - (trans.WithHoldingTax ?? 0);
                                        decimal agioDiff = trans.PayCurrencyRate ?? (trans.CurrencyRate ?? 0) - (trans.CurrencyRate ?? 0) - (trans.PayCurrencyRate ?? 0);
                                        amountBase = withholdingMarket * (trans.PayCurrencyRate ?? agioDiff) / trans.CurrencyDivide;
                                        amountBase = -amountBase;
                                        amountTranseNoExpense = 0;
                                        if (index == 16 && !br.BookDisagioSettlement && amountBase > 0)
                                        {
                                            transType = 15;
                                        }
                                        if ((index == 15 && amountBase > 0) | (index == 16 && amountBase < 0))
                                        {
                                            amountBase = 0;
                                        }
                                        if ((index == 15 && amountTranseNoExpense > 0) | (index == 16 && amountTranseNoExpense < 0))
                                        {
                                            amountTranseNoExpense = 0;
                                        }
                                    }
                                }

                                // A row is emitted when either amount is nonzero, so a line with
                                // an amount in only one currency still posts.
                                if (amountBase != 0 | amountTranseNoExpense != 0)
                                {
                                    GeneralLedger glVoucher = VoucherFromTransaction(trans, amountBase, amountTranseNoExpense, transType);
                                    // New rows carry the transaction's stored voucher value as
                                    // parsed. SetVoucherNumbers overwrites it when the list is
                                    // executed.
                                    if ((trans.GeneralLedgerVoucher ?? "") != "")
                                        glVoucher.Voucher = Parse.ParseLong(trans.GeneralLedgerVoucher);
                                    voucherList.Add(glVoucher);
                                }
                                // Every index adds its base amount to the running sum, and that
                                // amount is zero when nothing was emitted. The sum feeds the
                                // rounding check after both phases.
                                amount = amount + amountBase;
                            }
                        }
                    }

                    // Payment
                    if (trans.PayDate != null && trans.PayDate <= toDate)
                    {
                        // If voucher has been added in GeneralLedger, add corresponding voucher records in return.
                        if ((trans.GeneralLedgerVoucher2 ?? "") == "" | (trans.GeneralLedgerVoucher2 ?? "").StartsWith("-"))
                        {
                            // Check new records
                            for (int index = 9, loopTo1 = 11; index <= loopTo1; index++)
                            {
                                // The payment phase covers indexes 9 to 11 only. It runs when the
                                // pay date is on or before toDate and GeneralLedgerVoucher2 is
                                // open. Example, booked with payment: total 1000, CurrencyRate 10,
                                // PayCurrencyRate 10.2, CurrencyDivide 1. Bank gets -10200,
                                // liabilities +10000 and settlement +200, which sum to zero.
                                int transType = index;
                                amountTranseNoExpense = 0;
                                amountBase = 0;
                                // Bank Direkt
                                if (index == 9 && !br.BookBankDirect)
                                {
                                    // When the trade was booked to liabilities, the bank line is
                                    // posted at payment, at the pay-date rate through
                                    // amountSettlement.
                                    amountTranseNoExpense = -total;
                                    amountBase = -amountSettlement;
                                }
                                // Liabilities-Receivable
                                else if (index == 10)
                                {
                                    if (br.BookLiabilities && !br.BookBankDirect)
                                    {
                                        // This line clears the trade-time liability with the
                                        // opposite sign at the trade-date rate. A negative base
                                        // amount moves to receivables (type 11) when
                                        // BookReceivable is on.
                                        amountTranseNoExpense = total;
                                        amountBase = amountPayment;
                                        if (br.BookReceivable && amountBase < 0)
                                        {
                                            transType = 11;
                                        }
                                    }
                                }
                                // Settlement
                                else if (index == 11)
                                {
                                    if (br.BookAgioSettlement)
                                    {
                                        amountTranseNoExpense = 0;
                                        // The settlement difference is amountSettlement minus
                                        // amountPayment. A positive value goes to type 16 when
                                        // disagio settlement is split out; otherwise the line
                                        // posts as type 15.
                                        amountBase = -amountPayment + amountSettlement;
                                        if (amountBase > 0 && br.BookDisagioSettlement)
                                        {
                                            transType = 16;
                                        }
                                        else
                                        {
                                            transType = 15;
                                        }
                                    }
                                }

                                if (amountBase != 0 | amountTranseNoExpense != 0)
                                {
                                    GeneralLedger glVoucher = VoucherFromTransaction(trans, amountBase, amountTranseNoExpense, transType);
                                    if ((trans.GeneralLedgerVoucher2 ?? "") != "")
                                        glVoucher.Voucher = Parse.ParseLong(trans.GeneralLedgerVoucher2);
                                    // Payment rows are dated on the pay date and flagged
                                    // IsSettlement. That flag gives them separate vouchers in
                                    // SetVoucherNumbers and makes ExecuteBooking stamp
                                    // GeneralLedgerVoucher2.
                                    glVoucher.Date = trans.PayDate ?? trans.TradeDate;
                                    glVoucher.IsSettlement = true;
                                    // Bank and liability rows get the localized settlement prefix
                                    // in Status and ' Settlement' in TableType. The reversal query
                                    // above finds them through that prefix. Settlement agio rows
                                    // 15 and 16 keep their plain status and TableType.
                                    if (transType != 15 && transType != 16)
                                    {
                                        if (SettingsRepository.GeneralSetup.BaseLanguage == "Norsk")
                                            glVoucher.Status = "Oppgjør " + glVoucher.Status;
                                        else
                                            glVoucher.Status = "Settlement " + glVoucher.Status;
                                        if (!glVoucher.TableType.Contains("Settlement"))
                                            glVoucher.TableType = glVoucher.TableType + " Settlement";
                                    }
                                    voucherList.Add(glVoucher);
                                }
                                amount = amount + amountBase;
                            }
                        }
                    }

                    // Correct rounding error 
                    if (addRoundingVoucher && amount != 0)
                    {
                        // When the summed base amounts of both phases are nonzero, a type-99 row
                        // with TableType 'Rounding' is added carrying that sum and no
                        // trade-currency amount.
                        int transType = 99;
                        GeneralLedger glVoucher = VoucherFromTransaction(trans, amount, 0, transType);
                        glVoucher.TableType = "Rounding";
                        voucherList.Add(glVoucher);
                    }
                }
            }

            // Execute booking
            voucherNumberSet = false;
            if (executeBooking)
            {
                // Numbering must come before saving, because ExecuteBooking copies each row's
                // Voucher into the transaction's voucher fields.
                SetVoucherNumbers(ref voucherList);
                await ExecuteBooking(voucherList);
            }

            return voucherList;
        }

        /// <summary>
        /// Saves the rows and, if the save reports affected rows, writes each row's voucher number
        /// back onto its ProTransactions record. Numbers are drawn first when the list has not just
        /// been numbered by GetBookingList.
        /// </summary>
        public async Task<bool> ExecuteBooking(List<GeneralLedger> voucherList)
        {
            if (!voucherNumberSet)
            {
                SetVoucherNumbers(ref voucherList);
            }

            List<string> excludeFields = new List<string>();
            int resultValue = DatabaseHandler.Databases.LedgerBase.UpdateListToDatabase<GeneralLedger>(voucherList, excludeFields, "GeneralLedger");
            // Transactions are stamped only when the save reported affected rows. With a zero
            // result they stay unbooked, so the next GetBookingList produces the same rows again.
            if (resultValue > 0)
            {
                string voucherCriteria;
                foreach (GeneralLedger gl in voucherList)
                {
                    voucherCriteria = "";
                    // Rows are visited in list order and each one overwrites its transaction's
                    // field. The last non-settlement row, which is the rounding row when one
                    // exists, fixes GeneralLedgerVoucher. The last settlement row fixes
                    // GeneralLedgerVoucher2.
                    if (!gl.IsSettlement)
                        voucherCriteria = "GeneralLedgerVoucher=" + gl.Voucher.ToString();
                    else
                        voucherCriteria = "GeneralLedgerVoucher2=" + gl.Voucher.ToString();
                    DatabaseHandler.Databases.TotalBase.UpdateTable("ProTransactions", voucherCriteria, "Transnumber=" + gl.Transnumber.ToString());
                }
            }

            return resultValue > 0;
        }

        /// <summary>
        /// Gives each run of adjacent rows that share Transnumber, TableType and IsSettlement one
        /// voucher number, and draws a new number whenever any of the three changes. Example: one
        /// transaction's trade rows, its payment bank and liability rows, its settlement agio row
        /// and its rounding row receive four successive numbers. Reordering the list beforehand
        /// changes the grouping.
        /// </summary>
        private void SetVoucherNumbers(ref List<GeneralLedger> voucherList)
        {
            long transView = 0;
            string tableType = "";
            bool isSettlement = false;
            long currentVoucher = 0;

            foreach (GeneralLedger gl in voucherList)
            {
                if (gl.Transnumber != transView | gl.TableType != tableType | gl.IsSettlement != isSettlement)
                {
                    // The counter is chosen by the instrument's module. A symbol with no
                    // instrument uses the counter row with a blank module.
                    Instruments instView = instRep.GetInstrument(gl.Symbol);
                    string module = "";
                    if (instView != null)
                    {
                        module = instView.Module ?? "";
                    }
                    currentVoucher = GetNextVoucher(module, gl.Investor, gl.Portfolio);
                    transView = gl.Transnumber ?? 0;
                    tableType = gl.TableType;
                    isSettlement = gl.IsSettlement;
                }
                gl.Voucher = currentVoucher;
            }

            voucherNumberSet = true;
        }

        /// <summary>
        /// Builds one ledger row for a single account type of a transaction. It fills in the ledger
        /// account, a description-based status, the module tag in Text and a TableType derived from
        /// module, Type and TransType. IsSettlement starts false, and the payment phase sets it
        /// afterwards.
        /// </summary>
        private GeneralLedger VoucherFromTransaction(Transactions trans, decimal amountBase, decimal amountTrans, int bookTransType)
        {
            GeneralLedger voucher = new GeneralLedger();
            // The description is requested in English, but GetTransTypeDescription switches to the
            // Norwegian name when the base language is Norsk.
            string desc = GetTransTypeDescription(trans.Module, bookTransType, "English");

            // accountType is the booking index and transType is trans.Type. GetLedgerAccount
            // matches them against the Accounts columns TransType and TableType respectively.
            voucher.LedgerAccount = GetLedgerAccount(trans.Module, trans.Investor, trans.Portfolio, trans.Broker, bookTransType, trans.Type, trans.CurrencyTrade, trans.Sector, trans.InvestmentAccount, trans.Country);
            voucher.TransType = bookTransType;
            voucher.TransTypeName = bookTransType + "-" + desc;
            voucher.Date = trans.TradeDate;
            voucher.LedgerDate = DateTime.Now;
            voucher.Investor = trans.Investor;
            voucher.Portfolio = trans.Portfolio;
            voucher.Broker = trans.Broker;
            voucher.Transnumber = trans.Transnumber ?? 0;
            voucher.Amount = amountBase;
            voucher.CurrencyAmount = amountTrans;
            voucher.InvestmentAccount = trans.InvestmentAccount;
            voucher.Reference = trans.Reference;
            voucher.Symbol = trans.Symbol;
            voucher.CurrencyCode = trans.CurrencyTrade;
            voucher.StockType = trans.Sector;
            voucher.Country = trans.Country;
            voucher.Adviser = CurrentUser;

            // Set status
            if (SettingsRepository.GeneralSetup.BaseLanguage == "Norsk")
            {
                if (trans.Type == TransTypes.Buy)
                {
                    desc = desc + " Nytt kjøp";
                }
                else if (trans.TransType == TransTypes.Dividend)
                {
                    desc = desc + " Nytt utbytte";
                }
                else if (trans.TransType == TransTypes.Interest)
                {
                    desc = desc + " Ny kupong";
                }
                else if (trans.TransType == TransTypes.Deposits)
                {
                    desc = desc + " Ny balanse";
                }
                else if (trans.Type == "Sale")
                {
                    desc = desc + " Nytt salg";
                }
            }
            else
            {
                if (trans.Type == TransTypes.Buy)
                {
                    desc = desc + " New buy";
                }
                else if (trans.TransType == TransTypes.Dividend)
                {
                    desc = desc + " New dividend";
                }
                else if (trans.TransType == TransTypes.Interest)
                {
                    desc = desc + " New coupon";
                }
                else if (trans.TransType == TransTypes.Deposits)
                {
                    desc = desc + " New balance";
                }
                else if (trans.Type == "Sale")
                {
                    desc = desc + " New sale";
                }
            }
            voucher.Status = desc;
            voucher.Public = false;
            voucher.ManualVoucher = false;
            voucher.IsSettlement = false;

            // Text is the fixed tag followed by the upper-cased module. GetVoucherCriteria's
            // module filter, GetLedgerAccount's module match and UndoBooking's FUND routing all
            // depend on this form.
            voucher.Text = "GARROFEN-" + trans.Module.ToUpper();

            voucher.AccountName = GetAccountName(voucher.LedgerAccount);
            // TableType drives voucher grouping in SetVoucherNumbers and gets ' Settlement', '
            // Changed' or ' Deleted' appended elsewhere.
            voucher.TableType = TransTypes.GetTableType(trans.Module, trans.Type, trans.TransType);

            return voucher;
        }

        /// <summary>
        /// Builds a WHERE body on GeneralLedger from the filled fields of transactionCriteria plus
        /// advancedCriteria, joined with AND. Text fields go through SqlEscape.
        /// </summary>
        public string GetVoucherCriteria(Transactions transactionCriteria, string advancedCriteria)
        {
            string criteria = "";

            if (transactionCriteria.Transnumber != null && transactionCriteria.Transnumber != 0)
            {
                criteria += " AND GeneralLedger.Transnumber='" + transactionCriteria.Transnumber + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Symbol))
            {
                criteria += " AND GeneralLedger.Symbol='" + SqlEscape(transactionCriteria.Symbol) + "'";
            }
            // The literal value "string" is treated like an empty filter for this field and the
            // ones below.
            if (!string.IsNullOrEmpty(transactionCriteria.CurrencyCode) && transactionCriteria.CurrencyCode != "string")
            {
                criteria += " AND GeneralLedger.CurrencyCode='" + SqlEscape(transactionCriteria.CurrencyCode) + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Country) && transactionCriteria.Country != "string")
            {
                criteria += " AND GeneralLedger.Country='" + SqlEscape(transactionCriteria.Country) + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Module) && transactionCriteria.Module != "string")
            {
                criteria += " AND GeneralLedger.Text='GARROFEN-" + SqlEscape(transactionCriteria.Module.ToUpper()) + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Portfolio) && transactionCriteria.Portfolio != "string")
            {
                criteria += " AND GeneralLedger.Portfolio='" + SqlEscape(transactionCriteria.Portfolio) + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Sector) && transactionCriteria.Sector != "string")
            {
                criteria += " AND GeneralLedger.StockType='" + SqlEscape(transactionCriteria.Sector) + "'";
            }
            if (!string.IsNullOrEmpty(transactionCriteria.Investor) && transactionCriteria.Investor != "string")
            {
                criteria += " AND GeneralLedger.Investor='" + SqlEscape(transactionCriteria.Investor) + "'";
            }
            // advancedCriteria is appended unchanged. The ' AND ' in front of the first clause is
            // then removed. Example: "GeneralLedger.Symbol='ABC' AND GeneralLedger.Date>=...".
            if (advancedCriteria != null)
            {
                criteria += " AND " + advancedCriteria;
            }
            if (Parse.Left(criteria, 5) == " AND ")
            {
                criteria = criteria.Substring(5);
            }
            return criteria;
        }

        /// <summary>
        /// Returns the next voucher number from the Voucher counter table for a module and
        /// investor, and for a portfolio if that module keeps separate counters. The incremented
        /// value is written back before returning. Blank arguments match counter rows whose field
        /// is empty or NULL.
        /// </summary>
        public static int GetNextVoucher(string module, string investor, string portfolio, int firstVoucher = 10000)
        {
            int nextVoucher = 0;
            string criteria = "";
            bool voucherPerPortfolio = false;

            if (!string.IsNullOrEmpty(module))
            {
                criteria += "[Module]='" + SqlEscape(module) + "' AND ";
            }
            else
            {
                criteria = "([Module]='' OR [Module] IS NULL) AND ";
            }

            if (!string.IsNullOrEmpty(investor))
            {
                criteria += "Investor='" + SqlEscape(investor) + "' AND ";
            }
            else
            {
                criteria += "(Investor='' OR Investor IS NULL) AND ";
            }

            if (!string.IsNullOrEmpty(module))
            {
                // If the lookup for the module's settings throws, voucherPerPortfolio stays false
                // and the counter is shared across portfolios.
                try
                {
                    voucherPerPortfolio = SettingsRepository.ModuleSetup[SettingsRepository.ModuleIndex(module)].VoucherPerPortfolio;
                }
                catch
                {
                }
            }
            // Without VoucherPerPortfolio the portfolio argument is ignored, and only the counter
            // row with a blank portfolio matches.
            if (!string.IsNullOrEmpty(portfolio) & voucherPerPortfolio)
            {
                criteria += "Portfolio='" + SqlEscape(portfolio) + "' AND ";
            }
            else
            {
                criteria += "(Portfolio='' OR Portfolio IS NULL) AND ";
            }

            // Every branch above ends criteria with ' AND ', so this trim always runs before the
            // query is built.
            if (Parse.Right(criteria, 5) == " AND ")
            {
                criteria = Parse.LeftBut(criteria, 5);
            }
            VoucherNumber voucher = new VoucherNumber();
            using SqlDataReader voucherReader = DatabaseHandler.Databases.LedgerBase.OpenDataReader("SELECT * FROM Voucher WHERE " + criteria + " ORDER BY Module DESC");
            // The first row under Module DESC is used. Its VoucherLast plus one is returned and
            // stored; for example 10041 becomes 10042. When no row matches, the counter starts at
            // firstVoucher, 10000 by default.
            if (voucherReader.Read())
            {
                nextVoucher = Parse.ParseInt(voucherReader["VoucherLast"].ToString()) + 1;
                voucher.VoucherLast = nextVoucher.ToString();
                voucher.Investor = voucherReader["Investor"].ToString();
                if (voucherPerPortfolio)
                {
                    voucher.Portfolio = voucherReader["Portfolio"].ToString();
                }
                voucher.Module = voucherReader["Module"].ToString();
            }
            else
            {
                nextVoucher = firstVoucher;
                voucher.VoucherLast = nextVoucher.ToString();
                voucher.Investor = investor;
                if (voucherPerPortfolio)
                {
                    voucher.Portfolio = portfolio;
                }
                voucher.Module = module;
            }
            List<string> excludeFields = new List<string>();
            excludeFields.Add("Investor");
            excludeFields.Add("Portfolio");
            excludeFields.Add("Module");
            DatabaseHandler.Databases.LedgerBase.UpdateClassObjectToDatabase<VoucherNumber>(voucher, excludeFields, "Voucher", false);
            return nextVoucher;
        }

        /// <summary>
        /// Lists account mappings filtered by whichever arguments are non-empty. Without sort
        /// fields they are ordered from the most specific investor, portfolio and broker downward;
        /// with sort fields, DefaultAccount DESC is the final key.
        /// </summary>
        public IList<LedgerAccountClass> GetLedgerAccounts(string Investor = "", string Broker = "", string Portfolio = "",
                                                          string Module = "", string TransType = "", string CurrencyCode = "",
                                                          string sortField1 = "", string sortField2 = "", string sortField3 = "", string sortField4 = "")
        {
            string SqlText = "SELECT * FROM Accounts WHERE ";
            if (!string.IsNullOrEmpty(Investor))
            {
                SqlText += "Investor='" + SqlEscape(Investor) + "' AND ";
            }
            if (!string.IsNullOrEmpty(Broker))
            {
                SqlText += "Broker='" + SqlEscape(Broker) + "' AND ";
            }
            if (!string.IsNullOrEmpty(Portfolio))
            {
                SqlText += "Portfolio='" + SqlEscape(Portfolio) + "' AND ";
            }
            if (!string.IsNullOrEmpty(Module))
            {
                SqlText += "Module='" + SqlEscape(Module) + "' AND ";
            }
            if (!string.IsNullOrEmpty(TransType))
            {
                SqlText += "TransType='" + SqlEscape(TransType) + "' AND ";
            }
            if (!string.IsNullOrEmpty(CurrencyCode))
            {
                SqlText += "CurrencyCode='" + SqlEscape(CurrencyCode) + "' AND ";
            }
            // With at least one filter the trailing ' AND ' is removed. With none, the next check
            // removes the bare ' WHERE ' instead.
            if (Parse.Right(SqlText, 5) == " AND ")
            {
                SqlText = Parse.LeftBut(SqlText, 5);
            }
            if (Parse.Right(SqlText, 7) == " WHERE ")
            {
                SqlText = Parse.LeftBut(SqlText, 7);
            }
            if (string.IsNullOrEmpty(sortField1) & string.IsNullOrEmpty(sortField2) & string.IsNullOrEmpty(sortField3) & string.IsNullOrEmpty(sortField4))
            {
                SqlText += " ORDER BY Investor DESC, Portfolio DESC, Broker DESC, StockType DESC, Country DESC, DefaultAccount DESC";
            }
            else
            {
                SqlText += " ORDER BY " + (!string.IsNullOrEmpty(sortField1) ? sortField1 + "," : "")
                        + (!string.IsNullOrEmpty(sortField2) ? sortField2 + "," : "") + (!string.IsNullOrEmpty(sortField3) ? sortField3 + "," : "") + (!string.IsNullOrEmpty(sortField4) ? sortField4 + "," : "") + "DefaultAccount DESC";
            }

            return DatabaseHandler.Databases.LedgerBase.CreateListFromDatabaseTable<LedgerAccountClass>(SqlText);
        }

        /// <summary>
        /// Picks the single ledger account for one booking line. Every dimension matches either the
        /// given value or a blank or NULL wildcard, and accountType must match the TransType column
        /// exactly.
        /// </summary>
        public string GetLedgerAccount(string module, string investor, string portfolio, string broker, int accountType, string transType, string currencyCode, string sector, string investmentAccount, string country)
        {
            string taxCode = "";
            // If CountryCodes gives the transaction's country the tax code 'Not EEA', account rows
            // set up for 'Not EEA' also match as country rows.
            if (!string.IsNullOrEmpty(country))
            {
                string cc = DatabaseHandler.Databases.ServiceBase.GetFieldValue("SELECT TaxCode FROM CountryCodes WHERE Country='" + SqlEscape(country) + "'", "TaxCode");
                if (cc == "Not EEA")
                    taxCode = " OR Country='Not EEA'";
            }

            string moduleCriteria = "";
            if (!string.IsNullOrEmpty(module))
            {
                moduleCriteria = "([Module]='" + SqlEscape(module) + "' OR [Module]='GARROFEN-" + SqlEscape(module.ToUpper()) + "')";
            }
            // Within the same DefaultAccount value, descending order puts rows with a filled
            // Investor, Portfolio, Broker, StockType and Country ahead of blank or NULL ones. The
            // most specific mapping therefore wins, and LedgerAccount ASC breaks ties.
            string sqlText = "SELECT TOP 1 LedgerAccount FROM Accounts WHERE " + moduleCriteria + " AND (Investor='" + SqlEscape(investor) + "' OR Investor='' OR Investor IS NULL) AND (Portfolio='" + SqlEscape(portfolio) + "' OR Portfolio='' OR Portfolio IS NULL) AND (Broker='" + SqlEscape(broker) + "' OR Broker='' OR Broker IS NULL) AND (TableType='" + SqlEscape(transType) + "' OR TableType='' OR TableType IS NULL) AND (CurrencyCode='" + SqlEscape(currencyCode) + "' OR CurrencyCode='' OR CurrencyCode IS NULL) AND (StockType='" + SqlEscape(sector) + "' OR StockType='' OR StockType IS NULL) AND (Country='" + SqlEscape(country) + "' OR Country='' OR Country IS NULL" + taxCode + ") AND (InvestmentAccount='" + SqlEscape(investmentAccount) + "' OR InvestmentAccount='' OR InvestmentAccount IS NULL) AND TransType=" + accountType.ToString() + " ORDER BY DefaultAccount ASC, Investor DESC, Portfolio DESC, Broker DESC, StockType DESC, Country DESC, LedgerAccount ASC";
            return DatabaseHandler.Databases.LedgerBase.GetFieldValue(sqlText, "LedgerAccount");
        }

        /// <summary>
        /// Unknown accounts give an empty name instead of null.
        /// </summary>
        public string GetAccountName(string account)
        {
            string accountName = DatabaseHandler.Databases.LedgerBase.GetFieldValue("SELECT AccountName FROM Accounts WHERE LedgerAccount='" + SqlEscape(account) + "'", "AccountName");
            if (accountName == null)
            {
                accountName = "";
            }
            return accountName;
        }

        /// <summary>
        /// The language is used in the column name, so "English" reads EnglishName and the Norsk
        /// setting reads NorwegianName. These are the columns AddLedgerTransTypes fills. A missing
        /// row gives an empty string.
        /// </summary>
        public string GetTransTypeDescription(string module, int transType, string language = "English")
        {
            if (SettingsRepository.GeneralSetup.BaseLanguage == "Norsk")
                language = "Norwegian";
            string transTypeName = DatabaseHandler.Databases.LedgerBase.GetFieldValue("SELECT " + language + "Name FROM LedgerTransTypes WHERE Module='" + SqlEscape(module) + "' AND TransType=" + transType.ToString(), language + "Name");
            if (transTypeName == null)
            {
                transTypeName = "";
            }
            return transTypeName;
        }

        public IList<LedgerTransType> GetLedgerTransTypes(string Module = "")
        {
            string SqlText = "SELECT * FROM LedgerTransTypes";
            if (!string.IsNullOrEmpty(Module))
            {
                SqlText = SqlText + " WHERE Module='" + SqlEscape(Module) + "'";
            }
            SqlText = SqlText + " ORDER BY Module,TransType";
            return DatabaseHandler.Databases.LedgerBase.CreateListFromDatabaseTable<LedgerTransType>(SqlText);
        }

        /// <summary>
        /// Returns the marker that reversal rows carry in Status. The ledger queries above exclude
        /// both language variants with NOT LIKE, so the two literals must stay in step with those
        /// filters.
        /// </summary>
        public string GetRemovedText(string language = "")
        {
            string returnValue = "(removed)";
            if (string.IsNullOrEmpty(language))
            {
                language = SettingsRepository.GeneralSetup.BaseLanguage;
            }
            if (language == "Norsk" || language == "Norwegian")
            {
                returnValue = "(fjernet)";
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the localized settlement word used as the Status prefix on payment rows, picked
        /// the same way as the removed marker.
        /// </summary>
        public string GetSettlementText(string language = "")
        {
            string returnValue = "Settlement";
            if (string.IsNullOrEmpty(language))
            {
                language = SettingsRepository.GeneralSetup.BaseLanguage;
            }
            if (language == "Norsk" || language == "Norwegian")
            {
                returnValue = "Oppgjør";
            }
            return returnValue;
        }

        /// <summary>
        /// Null becomes an empty string and each single quote is doubled, so "it's" becomes "it''s"
        /// inside a quoted SQL literal.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        // Adds transaction types associated with the booking functionality.
        public string AddLedgerTransTypes()
        {
            // Each entry is Module;TransType;NorwegianName;EnglishName. For Stocks and Bonds the
            // numbers line up with GetBookingList's booking indexes, such as 2 and 3 for result, 9
            // for bank and 10 and 11 for liabilities and receivables, and 99 is its rounding row.
            List<string> info = new List<string>();
            info.Add("Stocks" + ";" + "1" + ";" + "Beholdning" + ";" + "Asset");
            info.Add("Stocks" + ";" + "2" + ";" + "Kurs Gevinst" + ";" + "Realized Profit");
            info.Add("Stocks" + ";" + "3" + ";" + "Kurs Tap" + ";" + "Realized Loss");
            info.Add("Stocks" + ";" + "4" + ";" + "Kurtasje" + ";" + "Brokerage");
            info.Add("Stocks" + ";" + "5" + ";" + "Valuta Gevinst" + ";" + "Agio");
            info.Add("Stocks" + ";" + "6" + ";" + "Valuta Tap" + ";" + "Disagio");
            info.Add("Stocks" + ";" + "7" + ";" + "Utbytte" + ";" + "Dividend");
            info.Add("Stocks" + ";" + "8" + ";" + "Emisjon" + ";" + "Share Issue");
            info.Add("Stocks" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Stocks" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Stocks" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Stocks" + ";" + "12" + ";" + "Kildeskatt" + ";" + "Withholding Tax");
            info.Add("Stocks" + ";" + "14" + ";" + "Aksje Lån Gebyr" + ";" + "Stock Loan Fee");
            info.Add("Stocks" + ";" + "15" + ";" + "Oppgjør Valuta Gevinst" + ";" + "Settlement Agio");
            info.Add("Stocks" + ";" + "16" + ";" + "Oppgjør Valuta Tap" + ";" + "Settlement Disagio");
            info.Add("Stocks" + ";" + "20" + ";" + "Laveste Verdi Prinsipp" + ";" + "Lowest Value Principle");
            info.Add("Stocks" + ";" + "21" + ";" + "Markeds Verdi Endring" + ";" + "Market Value Change");
            info.Add("Stocks" + ";" + "22" + ";" + "Urealisert Gevinst" + ";" + "Unrealized Profit");
            info.Add("Stocks" + ";" + "23" + ";" + "Urealisert Tap" + ";" + "Unrealized Loss");
            info.Add("Stocks" + ";" + "25" + ";" + "Urealisert Agio" + ";" + "Unrealized Agio");
            info.Add("Stocks" + ";" + "26" + ";" + "Urealisert Disagio" + ";" + "Unrealized Disagio");
            info.Add("Stocks" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            info.Add("Bonds" + ";" + "1" + ";" + "Beholdning" + ";" + "Asset");
            info.Add("Bonds" + ";" + "2" + ";" + "Kurs Gevinst" + ";" + "Realized Profit");
            info.Add("Bonds" + ";" + "3" + ";" + "Kurs Tap" + ";" + "Realized Loss");
            info.Add("Bonds" + ";" + "4" + ";" + "Kurtasje" + ";" + "Brokerage");
            info.Add("Bonds" + ";" + "5" + ";" + "Valuta Gevinst" + ";" + "Agio");
            info.Add("Bonds" + ";" + "6" + ";" + "Valuta Tap" + ";" + "Disagio");
            info.Add("Bonds" + ";" + "7" + ";" + "Renter" + ";" + "Interest");
            info.Add("Bonds" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Bonds" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Bonds" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Bonds" + ";" + "12" + ";" + "Kildeskatt" + ";" + "Withholding Tax");
            info.Add("Bonds" + ";" + "15" + ";" + "Oppgjør Valuta Gevinst" + ";" + "Settlement Agio");
            info.Add("Bonds" + ";" + "16" + ";" + "Oppgjør Valuta Tap" + ";" + "Settlement Disagio");
            info.Add("Bonds" + ";" + "20" + ";" + "Laveste Verdi Prinsipp" + ";" + "Lowest Value Principle");
            info.Add("Bonds" + ";" + "21" + ";" + "Markeds Verdi Endring" + ";" + "Market Value Change");
            info.Add("Bonds" + ";" + "22" + ";" + "Urealisert Gevinst" + ";" + "Unrealized Profit");
            info.Add("Bonds" + ";" + "23" + ";" + "Urealisert Tap" + ";" + "Unrealized Loss");
            info.Add("Bonds" + ";" + "25" + ";" + "Urealisert Agio" + ";" + "Unrealized Agio");
            info.Add("Bonds" + ";" + "26" + ";" + "Urealisert Disagio" + ";" + "Unrealized Disagio");
            info.Add("Bonds" + ";" + "27" + ";" + "Påløpte Renter" + ";" + "Accrued Interest");
            info.Add("Bonds" + ";" + "28" + ";" + "Balanse Påløpte" + ";" + "Balance Accrued");
            info.Add("Bonds" + ";" + "29" + ";" + "Amortized Cost" + ";" + "Amortized Cost");
            info.Add("Bonds" + ";" + "30" + ";" + "Balanse Amortized" + ";" + "Balance Amortized");
            info.Add("Bonds" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            info.Add("Money" + ";" + "1" + ";" + "Aktiva Konto" + ";" + "Assets");
            info.Add("Money" + ";" + "2" + ";" + "Passiva Konto" + ";" + "Liabilities");
            info.Add("Money" + ";" + "3" + ";" + "Kapital Konto" + ";" + "Capital");
            info.Add("Money" + ";" + "4" + ";" + "Gebyr" + ";" + "Fee");
            info.Add("Money" + ";" + "5" + ";" + "Valuta Gevinst" + ";" + "Agio");
            info.Add("Money" + ";" + "6" + ";" + "Valuta Tap" + ";" + "Disagio");
            info.Add("Money" + ";" + "7" + ";" + "Renter" + ";" + "Interest");
            info.Add("Money" + ";" + "8" + ";" + "Avdrag" + ";" + "Instalment");
            info.Add("Money" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Money" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Money" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Money" + ";" + "12" + ";" + "Straffegebyr" + ";" + "Penal Fee");
            info.Add("Money" + ";" + "16" + ";" + "Ekstern Betaling" + ";" + "External Payment");
            info.Add("Money" + ";" + "25" + ";" + "Urealisert Agio" + ";" + "Unrealized Agio");
            info.Add("Money" + ";" + "26" + ";" + "Urealisert Disagio" + ";" + "Unrealized Disagio");
            info.Add("Money" + ";" + "27" + ";" + "Påløpte Renter" + ";" + "Accrued Interest");
            info.Add("Money" + ";" + "28" + ";" + "Balanse Påløpte" + ";" + "Balance Accrued");
            info.Add("Money" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            info.Add("Forex" + ";" + "1" + ";" + "Spot Aktiva" + ";" + "Spot Assets");
            info.Add("Forex" + ";" + "2" + ";" + "Spot Passiva" + ";" + "Spot Liabilities");
            info.Add("Forex" + ";" + "4" + ";" + "Gebyr" + ";" + "Fee");
            info.Add("Forex" + ";" + "5" + ";" + "Termin Passiva" + ";" + "Term Liabilities");
            info.Add("Forex" + ";" + "6" + ";" + "Termin Aktiva" + ";" + "Term Assets");
            info.Add("Forex" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Forex" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Forex" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Forex" + ";" + "21" + ";" + "Markeds Verdi Agio" + ";" + "Market Value Agio");
            info.Add("Forex" + ";" + "22" + ";" + "Markeds Verdi Disagio" + ";" + "Market Value Disagio");
            info.Add("Forex" + ";" + "25" + ";" + "Urealisert Agio" + ";" + "Unrealized Agio");
            info.Add("Forex" + ";" + "26" + ";" + "Urealisert Disagio" + ";" + "Unrealized Disagio");
            info.Add("Forex" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            info.Add("Derivat" + ";" + "1" + ";" + "Beholdning" + ";" + "Asset");
            info.Add("Derivat" + ";" + "2" + ";" + "Kurs gevinst" + ";" + "Rate Profit");
            info.Add("Derivat" + ";" + "3" + ";" + "Kurs tap" + ";" + "Rate Loss");
            info.Add("Derivat" + ";" + "4" + ";" + "Kurtasje" + ";" + "Brokerage");
            info.Add("Derivat" + ";" + "5" + ";" + "Valuta gevinst" + ";" + "Agio");
            info.Add("Derivat" + ";" + "6" + ";" + "Valuta tap" + ";" + "Disagio");
            info.Add("Derivat" + ";" + "7" + ";" + "Premie inntekt" + ";" + "Prize Sell");
            info.Add("Derivat" + ";" + "8" + ";" + "Premie utgift" + ";" + "Prize Buy");
            info.Add("Derivat" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Derivat" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Derivat" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Derivat" + ";" + "12" + ";" + "Redusert tap aksjer" + ";" + "Reduzed Loss Stocks");
            info.Add("Derivat" + ";" + "13" + ";" + "Beholdning nedskrevne aksjer '" + ";" + "Asset Write Down Stocks");
            info.Add("Derivat" + ";" + "14" + ";" + "Clearing" + ";" + "Clearing");
            info.Add("Derivat" + ";" + "15" + ";" + "Oppgjør Valuta Gevinst" + ";" + "Settlement Agio");
            info.Add("Derivat" + ";" + "16" + ";" + "Oppgjør Valuta Tap" + ";" + "Settlement Disagio");
            info.Add("Derivat" + ";" + "17" + ";" + "Gjeld Beholdning" + ";" + "Liabilities Asset");
            info.Add("Derivat" + ";" + "18" + ";" + "Fordring Beholdning" + ";" + "Receivable Asset");
            info.Add("Derivat" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            info.Add("Fund" + ";" + "1" + ";" + "Andelskapital" + ";" + "Cooperative Share Capital");
            info.Add("Fund" + ";" + "2" + ";" + "Overkurs" + ";" + "Over Rate");
            info.Add("Fund" + ";" + "4" + ";" + "Trans.gebyr forv.selsk." + ";" + "Management Fee");
            info.Add("Fund" + ";" + "5" + ";" + "Valuta Gevinst" + ";" + "Agio");
            info.Add("Fund" + ";" + "6" + ";" + "Valuta Tap" + ";" + "Disagio");
            info.Add("Fund" + ";" + "7" + ";" + "Påløpt rente K/S" + ";" + "Accrued Interest B/S");
            info.Add("Fund" + ";" + "8" + ";" + "Trans.gebyr tegn.sted" + ";" + "Dealer Fee");
            info.Add("Fund" + ";" + "9" + ";" + "Bank" + ";" + "Bank");
            info.Add("Fund" + ";" + "10" + ";" + "Gjeld" + ";" + "Liabilities");
            info.Add("Fund" + ";" + "11" + ";" + "Fordring" + ";" + "Receivable");
            info.Add("Fund" + ";" + "12" + ";" + "Administrasjonshonorarer" + ";" + "Administration fee");
            info.Add("Fund" + ";" + "13" + ";" + "Diverse inntekter" + ";" + "Miscellaneous Income");
            info.Add("Fund" + ";" + "14" + ";" + "Diverse kostnader" + ";" + "Miscellaneous Charges");
            info.Add("Fund" + ";" + "15" + ";" + "Renteinntekter" + ";" + "Interest Income");
            info.Add("Fund" + ";" + "16" + ";" + "Rente/utb. utbetaling" + ";" + "Interest/Div. Payment");
            info.Add("Fund" + ";" + "17" + ";" + "Forvaringsgebyr" + ";" + "Custody Fee");
            info.Add("Fund" + ";" + "18" + ";" + "Ytelsegebyr" + ";" + "Performance Fee");
            info.Add("Fund" + ";" + "19" + ";" + "Utbytte" + ";" + "Dividend");
            info.Add("Fund" + ";" + "20" + ";" + "Utbytte Tilbakeholdt Skatt" + ";" + "Dividend Withholding Tax");
            info.Add("Fund" + ";" + "21" + ";" + "Gjeld Påløpte Administrasjonsgebyr" + ";" + "Liabilities Accrued Administration Fee");
            info.Add("Fund" + ";" + "22" + ";" + "Gjeld Påløpte Forvaringsgebyr" + ";" + "Liabilities Accrued Custody Fee");
            info.Add("Fund" + ";" + "23" + ";" + "Fordring Påløpte Bankrente" + ";" + "Receivable Accrued Bank Interest");
            info.Add("Fund" + ";" + "25" + ";" + "Oppgjør Valuta Gevinst" + ";" + "Settlement Agio");
            info.Add("Fund" + ";" + "26" + ";" + "Oppgjør Valuta Tap" + ";" + "Settlement Disagio");
            info.Add("Fund" + ";" + "31" + ";" + "Trans.gebyr fond" + ";" + "Fund Fee");
            info.Add("Fund" + ";" + "32" + ";" + "Annen Egenkapital" + ";" + "Other Equity Capital");
            info.Add("Fund" + ";" + "99" + ";" + "Avrunding" + ";" + "Rounding");

            string resultMessage = "";
            Dictionary<string, string> sqlValues = new Dictionary<string, string>();
            foreach (string lineItem in info)
            {
                string[] itemInfo = lineItem.Split(';');
                // Only lines that split into exactly four parts are stored. The rest are collected
                // into the returned message, so an empty return means every line was processed.
                if (itemInfo.Count() == 4)
                {
                    sqlValues.Clear();
                    sqlValues.Add("Module", Parse.ParseToDatabaseStringOrNull(itemInfo[0].ToString()));
                    sqlValues.Add("TransType", itemInfo[1].ToString());
                    sqlValues.Add("NorwegianName", Parse.ParseToDatabaseStringOrNull(itemInfo[2].ToString()));
                    sqlValues.Add("EnglishName", Parse.ParseToDatabaseStringOrNull(itemInfo[3].ToString()));
                    // Each record is written with UpdateRecord to the LedgerTransTypes row keyed
                    // by Module and TransType.
                    string specificCriteria = string.Format("Module='{0}' AND TransType={1}", itemInfo[0].ToString(), itemInfo[1].ToString());
                    DatabaseHandler.Databases.LedgerBase.UpdateRecord("LedgerTransTypes", specificCriteria, sqlValues, false, false);
                }
                else
                {
                    resultMessage += "Wrong format of TransTypeInfo line " + lineItem + Environment.NewLine;
                }
            }
            return resultMessage;
        }

        /// <summary>
        /// Reverses or deletes the ledger rows matched by generalLedgerCriteria and points each
        /// affected transaction back to its previous voucher. When none remains, it writes -1,
        /// which GetBookingList picks up for rebooking.
        /// </summary>
        public long UndoBooking(string generalLedgerCriteria, bool deleteLedgerRecords, bool addChangeRecords, bool createVoucherRecordsForChanged)
        {
            long returnValue = 0;
            ErrorMessage = "";
            List<GeneralLedger> voucherList;
            voucherList = DatabaseHandler.Databases.LedgerBase.CreateListFromDatabaseTable<GeneralLedger>("SELECT * FROM GeneralLedger WHERE " + generalLedgerCriteria);
            // Exactly one of deleteLedgerRecords and addChangeRecords must be true. Otherwise
            // ErrorMessage is set and 0 is returned before any change is made.
            if ((!deleteLedgerRecords & !addChangeRecords) | (deleteLedgerRecords & addChangeRecords))
            {
                ErrorMessage = "One of the parameters deleteLedgerRecords and addChangeRecords has to be true!";
                return 0;
            }
            else
            {
                // voucher and transNumberView carry over from one ledger row to the next, so
                // consecutive rows of one transaction can share a correction voucher and a
                // looked-up previous voucher.
                int voucher = -1;
                long transNumberView = -1;

                foreach (GeneralLedger gl in voucherList)
                {
                    DataConnector myConnection = DatabaseHandler.Databases.TotalBase;
                    string dbTable = "Transactions";
                    string module = gl.Text;
                    // Rows whose Text contains FUND are linked to the fund database. Their Status
                    // decides between FundTransactions and Transactions. All other rows use
                    // Transactions in the total database.
                    if (module.Contains("FUND", StringComparison.OrdinalIgnoreCase))
                    {
                        module = Modules.Fund;
                        myConnection = DatabaseHandler.Databases.FundBase;
                        if (gl.Status.Contains("fondtransaksjon") || gl.Status.Contains("FundTransaction"))
                        {
                            dbTable = "FundTransactions";
                        }
                        else
                        {
                            dbTable = "Transactions";
                        }
                    }
                    else
                    {
                        module = Modules.Total;
                        myConnection = DatabaseHandler.Databases.TotalBase;
                        dbTable = "Transactions";
                    }
                    // Only rows flagged Public get a correction. The correction is a negated copy
                    // with a fresh voucher, Public cleared, and a translated 'Corr. ' prefix plus
                    // the removed marker. It is inserted through Dapper.Contrib on a ledger
                    // connection.
                    if (addChangeRecords && gl.Public == true)
                    {
                        using (IDbConnection conn = CreateConnection(Modules.Ledger))
                        {
                            // A new correction voucher is drawn when the Transnumber changes or
                            // none is held yet. Consecutive rows of one transaction therefore
                            // share a number.
                            if (gl.Transnumber != transNumberView | voucher == -1)
                            {
                                voucher = GetNextVoucher(module, gl.Investor, gl.Portfolio);
                                transNumberView = gl.Transnumber ?? 0;
                            }

                            gl.Voucher = voucher;
                            gl.Public = false;
                            gl.Status = TranslationRepository.Translate("Corr. ") + gl.Status;
                            gl.Amount = -gl.Amount;
                            gl.CurrencyAmount = -gl.CurrencyAmount;
                            if (!gl.Status.Contains("(fjernet)") & !gl.Status.Contains("(removed)"))
                            {
                                gl.Status = gl.Status + " " + TranslationRepository.Translate("(removed)");
                            }

                            returnValue += conn.Insert(gl);
                        }
                    }

                    // Deleting rows, or asking for voucher records for changed rows, forces the
                    // previous-voucher lookup below instead of reusing the correction voucher.
                    if (deleteLedgerRecords | createVoucherRecordsForChanged)
                    {
                        voucher = -1;
                    }
                    if (gl.Transnumber != null)
                    {
                        string sqlText = "SELECT GeneralLedgerVoucher,GeneralLedgerVoucher2 FROM " + dbTable + " WHERE Transnumber=" + gl.Transnumber.ToString();
                        using SqlDataReader reader = myConnection.OpenDataReader(sqlText);
                        while (reader.Read())
                        {
                            int? v1 = Parse.ParseInt(reader["GeneralLedgerVoucher"].ToString());
                            int? v2 = Parse.ParseInt(reader["GeneralLedgerVoucher2"].ToString());
                            // A row counts as settlement side when its Status has a settlement
                            // word, or when it is flagged IsSettlement and its voucher differs
                            // from GeneralLedgerVoucher2. That side decides which voucher field is
                            // looked up and rewritten.
                            bool prompt = true;
                            if (gl.Status.Contains("Oppgjør") | gl.Status.Contains("Settlement") | ((gl.IsSettlement && gl.Voucher != v2)))
                            {
                                prompt = true;
                            }
                            else
                            {
                                prompt = false;
                            }
                            // The lookup finds the latest earlier voucher for this Transnumber and
                            // Text below the current stored value on the same side. Ordering by
                            // LedgerDate then Voucher, both descending, puts the newest first.
                            if (voucher == -1)
                            {
                                string voucherQueryAddition = "";
                                if (!prompt)
                                {
                                    voucherQueryAddition = " AND Voucher<'" + v1.ToString() + "' AND (Not [Status] Like '%Oppgjør%' AND Not [Status] Like '%Settlement%' AND (IsSettlement = 0 OR IsSettlement IS NULL))";
                                }
                                else
                                {
                                    voucherQueryAddition = " AND Voucher<'" + v2.ToString() + "' AND NOT (Not [Status] Like '%Oppgjør%' AND Not [Status] Like '%Settlement%' AND (IsSettlement = 0 OR IsSettlement IS NULL))";
                                }
                                string querySqlText = "SELECT TOP 1 Voucher FROM GeneralLedger WHERE Transnumber='" + gl.Transnumber.ToString() + "' AND [Text]='" + SqlEscape(gl.Text) + "'" + voucherQueryAddition + " ORDER BY LedgerDate DESC,Voucher DESC";
                                voucher = Parse.ParseInt(DatabaseHandler.Databases.LedgerBase.GetFieldValue(querySqlText, "Voucher"));
                                // No earlier voucher yields -1. That value is written to the
                                // transaction below, and its '-' prefix makes GetBookingList
                                // rebook the transaction.
                                if (voucher == 0)
                                {
                                    voucher = -1;
                                }
                            }
                            // The result is stored in GeneralLedgerVoucher for trade-side rows and
                            // in GeneralLedgerVoucher2 for settlement-side rows.
                            if (!prompt)
                            {
                                myConnection.UpdateTable(dbTable, "GeneralLedgerVoucher=" + voucher.ToString(), "Transnumber=" + gl.Transnumber.ToString());
                            }
                            else
                            {
                                myConnection.UpdateTable(dbTable, "GeneralLedgerVoucher2=" + voucher.ToString(), "Transnumber=" + gl.Transnumber.ToString());
                            }
                        }
                    }

                    // The ledger row is deleted only after its transaction has been relinked.
                    // voucher is reset so the next row performs its own lookup.
                    if (deleteLedgerRecords)
                    {
                        voucher = -1;
                        transNumberView = gl.Transnumber ?? 0;
                        DatabaseHandler.Databases.LedgerBase.DeleteTable("GeneralLedger", "AutoID=" + gl.AutoID.ToString());
                    }
                }
            }

            return returnValue;
        }
    }
}
