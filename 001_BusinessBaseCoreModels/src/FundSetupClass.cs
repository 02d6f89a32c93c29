/*
 * Holds one row of fund module setup: transaction number counters, institute and archive
 * identifiers, fee and calculation switches, and precision settings.
 */
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class FundSetupClass
    {
        /// <summary>
        /// Key tells Dapper.Contrib that AutoID is generated by the database, so Insert leaves it
        /// out and returns the new value.
        /// </summary>
        [Key]
        public long AutoID { get; set; }
        /// <summary>
        /// Deals and fund transactions each have a current counter and a Start twin.
        /// </summary>
        public long DealsTransnumber { get; set; }
        public long StartDealsTransnumber { get; set; }
        public long FundTransnumber { get; set; }
        public long StartFundTransnumber { get; set; }
        public string InstituteNumber { get; set; }
        public string InstituteType { get; set; }
        public string ArchiveNumber { get; set; }
        public bool IncludeFundFee { get; set; }
        public bool IncludeManagementFee { get; set; }
        public bool IncludeDealerFee { get; set; }
        public bool CalculateManagementFee { get; set; }
        public bool CalculateCustodyFee { get; set; }
        public bool SaveRateAutomatic { get; set; }
        public bool SaveOnlyPaid { get; set; }
        /// <summary>
        /// Amounts, rates and holdings each have their own precision, stored as a plain int.
        /// </summary>
        public int AmountPrecision { get; set; }
        public int RatePrecision { get; set; }
        public int HoldingsPrecision { get; set; }
        public bool CalculatePerformanceP { get; set; }
        public bool CalculatePerformanceM { get; set; }
        public bool TurnOffWarnings { get; set; }
        public bool ShowFundInTotal { get; set; }
        public bool SetTransactionRateAfterNAV { get; set; }
    }
}
