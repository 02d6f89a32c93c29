/*
 * Maps one row of the ModuleSetup table. It holds a module's default investor, portfolio, broker,
 * symbol prefix and interest, plus flags and numbers that set expense estimation, settlement days,
 * approval and payment handling, valuation method, precision, rounding and which postings are
 * booked.
 */
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models
{
    [Table("ModuleSetup")]
    public class ModuleSetupClass
    {
        /// <summary>
        /// Dapper.Contrib's Key marks a database-generated id, and ExplicitKey on Module marks one
        /// the caller supplies; this class carries both.
        /// </summary>
        [Dapper.Contrib.Extensions.Key]
        public int AutoID { get; set; }

        [ExplicitKey]
        [Required]
        public string? Module { get; set; }

        public string? DefaultInvestor { get; set; }

        public string? DefaultPortfolio { get; set; }

        public string? DefaultBroker { get; set; }

        public string? DefaultSymbolPrefix { get; set; }

        public string? DefaultInterest { get; set; }

        public string? AddressTypes { get; set; }

        public bool UpdateToMoney { get; set; }

        public bool NotUpdateImported { get; set; }

        public int? AlarmDays { get; set; }

        public bool AlarmOn { get; set; }

        public string? EstimateExpenses { get; set; }

        /// <summary>
        /// Minimum, fixed and percent expenses are three independent decimals; how they combine is
        /// left to the code that reads them.
        /// </summary>
        public decimal MinimumExpenses { get; set; }

        public decimal FixedExpenses { get; set; }

        public decimal ExpensesPercent { get; set; }

        public bool IncludeExpensesInAmount { get; set; }

        public bool UseOfPaid { get; set; }

        public int? DaysToSettlement { get; set; }

        public bool UseOfApproved { get; set; }

        public bool LockedIfApproved { get; set; }

        public bool MirrorBooking { get; set; }

        /// <summary>
        /// Nullable precisions, so null means no precision was set, as distinct from 0 decimals.
        /// </summary>
        public int? RatePrecision { get; set; }

        public int? AmountPrecision { get; set; }

        /// <summary>
        /// AverageValues and FIFOValues are separate bools, and nothing here stops both or neither
        /// from being set; the same holds for SellPerBroker and SellPerPortfolio.
        /// </summary>
        public bool AverageValues { get; set; }

        public bool FIFOValues { get; set; }

        public bool DealCurrRateFromPayment { get; set; }

        public bool AccruedWithMarketRate { get; set; }

        public bool ShowUSRate { get; set; }

        public decimal? RoundTransAmount { get; set; }

        public bool SellPerBroker { get; set; }

        public bool SellPerPortfolio { get; set; }

        public bool ManuallyClosing { get; set; }

        public bool LIFOOnReservation { get; set; }

        public bool VoucherPerPortfolio { get; set; }

        public bool SplitProfitLoss { get; set; }

        public bool SplitReceivableAndLiabilities { get; set; }

        public bool ExcludeExpenses { get; set; }

        public bool ExcludeAgio { get; set; }

        public bool ExpensesOnSale { get; set; }

        /// <summary>
        /// The BookingWith flags are independent, so any combination of approved, payment and
        /// settlement can be set at once.
        /// </summary>
        public bool BookingWithApproved { get; set; }

        public bool BookingWithPayment { get; set; }

        public bool BookingWithSettlement { get; set; }

        public bool BookMVPBooking { get; set; }

        public bool BookAccrued { get; set; }

        public bool BookUnrealizedAgio { get; set; }

        public bool BookAmortizedCost { get; set; }

        public bool RoundingOnCorporateActions { get; set; }
    }
}
