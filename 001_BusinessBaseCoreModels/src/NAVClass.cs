/*
 * Holds one net asset value calculation for a fund on NAVDate: cost price, paid interest,
 * unrealized and realized results, accrued bond and money interest, portfolio value and cash. It
 * splits receivables and liabilities by securities, fund, shareholder and cash, keeps fees and
 * deferred tax in two parts around the last NAV, and adds capitalized items, total fund value,
 * units, per-unit value, subscription and redemption rates, and the adviser.
 */
namespace BusinessBaseCore.Models
{
    public class NAVClass
    {
        public string? FundCode { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so an instance never filled in holds DateTime.MinValue.
        /// </summary>
        public DateTime NAVDate { get; set; }

        /// <summary>
        /// Every amount from here down is a non-nullable decimal, so one left unset reads as 0 and
        /// cannot be told apart from a real zero.
        /// </summary>
        public decimal CostPrice { get; set; }

        public decimal PaidSecurityInterest { get; set; }

        public decimal UnrealizedResult { get; set; }

        public decimal AccruedBondsEnd { get; set; }

        public decimal AccruedBondsStart { get; set; }

        public decimal PortfolioValue { get; set; }

        public decimal Cash { get; set; }

        public decimal AccruedMoneyToLastNAV { get; set; }

        public decimal AccruedMoneyFromLastNAV { get; set; }

        public decimal ReceivableSecurities { get; set; }

        public decimal ReceivableFund { get; set; }

        public decimal ReceivableShareholder { get; set; }

        public decimal ReceivableCash { get; set; }

        public decimal LiabilitiesSecurities { get; set; }

        public decimal LiabilitiesFund { get; set; }

        public decimal LiabilitiesShareholder { get; set; }

        public decimal LiabilitiesCash { get; set; }

        public decimal SubscriptionChargeThisYear { get; set; }

        /// <summary>
        /// Fees, accrued money and deferred tax each come as a ToLastNAV and a FromLastNAV amount;
        /// the class keeps them apart and adds nothing together.
        /// </summary>
        public decimal AdministrationFeeToLastNAV { get; set; }

        public decimal AdministrationFeeFromLastNAV { get; set; }

        public decimal CustodyFeeToLastNAV { get; set; }

        public decimal CustodyFeeFromLastNAV { get; set; }

        public decimal DeferredTaxToLastNAV { get; set; }

        public decimal DeferredTaxFromLastNAV { get; set; }

        public decimal TotalFundValue { get; set; }

        public decimal NumberOfUnits { get; set; }

        public decimal ValuePerUnit { get; set; }

        public decimal SubscriptionRate { get; set; }

        public decimal RedemptionRate { get; set; }

        public decimal InterestDividendPerUnit { get; set; }

        public decimal PaidShareholderInterest { get; set; }

        public decimal CapitalizedFundInterest { get; set; }

        public decimal CapitalizedBankInterest { get; set; }

        public decimal CapitalizedFundFee { get; set; }

        public decimal CapitalizedAdminFee { get; set; }

        public decimal CapitalizedCost { get; set; }

        public decimal CapitalizedTax { get; set; }

        public decimal TotalFundTransAmountBaseThisYear { get; set; }

        public decimal IncludedNAVInterest { get; set; }

        public decimal RealizedResult { get; set; }

        public string? Adviser { get; set; }

    }
}
