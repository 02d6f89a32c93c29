/*
 * Holds the row labels of a NAV statement as get-only properties that each return a fixed string.
 * Most labels start with a sign: "+" and "-" read as adding or subtracting that row, and "=" marks
 * a result row. Labels without a sign, such as Cost price, Cash, Number of units and the rates,
 * open a block or stand alone. Related items come in pairs split at the last NAV, for bank
 * interest, admin fee, custody fee and deferred tax.
 */
namespace BusinessBaseCore.Models
{
    public static class NAVDecription
    {
        public static string CostPrice { get { return "Cost price"; } }
        /// <summary>
        /// The minus sign here means paid interest reads as a deduction from cost price.
        /// </summary>
        public static string PaidInterest { get { return "- Paid Interest"; } }
        public static string Unrealized { get { return "+ Unrealized"; } }
        public static string AccruedInterest { get { return "+ Accrued Interest"; } }
        /// <summary>
        /// This result row closes the block that starts at CostPrice: cost price, less paid
        /// interest, plus unrealized, plus accrued interest.
        /// </summary>
        public static string PortfolioValue { get { return "= Portfolio Value"; } }
        public static string Cash { get { return "Cash"; } }
        public static string AccruedBankInterestToLastNAV { get { return "+ Accrued bank interest to last NAV"; } }
        public static string AccruedBankInterestFromLastNAV { get { return "+ Accrued bank interest from last NAV"; } }
        public static string ReceivableSecurities { get { return "+ Receivable securities"; } }
        public static string OtherReceivable { get { return "+ Other receivable"; } }
        public static string LiabilitiesSecurities { get { return "+ Liabilities securities"; } }
        public static string OtherLiabilities { get { return "+ Other liabilities"; } }
        public static string SubscriptionCharge { get { return "- Subscription charge"; } }
        public static string AccumulatedAdminFeeToLastNAV { get { return "- Accumulated admin fee to last NAV"; } }
        public static string AccumulatedAdminFeeFromLastNAV { get { return "- Accumulated admin fee from last NAV"; } }
        public static string AccumulatedCustodyFeeToLastNAV { get { return "- Accumulated custody fee to last NAV"; } }
        public static string AccumulatedCustodyFeeFromLastNAV { get { return "- Accumulated custody fee from last NAV"; } }
        public static string DeferredTaxToLastNAV { get { return "- Deferred tax to last NAV"; } }
        public static string DeferredTaxFromLastNAV { get { return "- Deferred tax from last NAV"; } }
        /// <summary>
        /// This final "=" row follows the cash, receivable, liability, charge, fee and tax rows.
        /// </summary>
        public static string TotalValueFund { get { return "= Total value fund"; } }
        /// <summary>
        /// From here on the labels carry no sign and name per-unit and rate figures rather than
        /// rows of the sum.
        /// </summary>
        public static string NumberOfUnits { get { return "Number of units"; } }
        public static string ValuePerUnits { get { return "Value per units"; } }
        public static string SubscriptionRate { get { return "Subscription rate"; } }
        public static string RedemptionRate { get { return "Redemption rate"; } }
        public static string InterestDividendPerUnit { get { return "Interest/Dividend per unit"; } }
    }
}
