/*
 * Holds one investor's row while an order is allocated. It carries cash and market values and
 * assets at investor and group level, the registered limit and its type, the order's amounts
 * checked against them, the new percent, and the resulting expenses, interest, amounts and
 * transaction number. Include marks the rows chosen in the UI, and ErrorCode and ErrorText report
 * a problem found for the row.
 */
namespace BusinessBaseCore.Models
{
    public class OrderAllocation
    {
        /// <summary>
        /// A long here, while Order.OrderNumber is an int?, so a value copies from Order by
        /// widening but needs a cast to go back.
        /// </summary>
        public long OrderNumber { get; set; }

        public string? Symbol { get; set; }

        public string? InvestorGroup { get; set; }

        public string? Investor { get; set; }

        public string? InvestorName { get; set; }

        public string? Portfolio { get; set; }

        public string? Side { get; set; }

        public decimal MarketValueCash { get; set; }

        public string? InvestmentAccount { get; set; }

        public decimal MarketValueLimit { get; set; }

        public decimal MarketValueOther { get; set; }

        public decimal MarketValueInvestor { get; set; }

        public decimal MarketValueInvestorGroup { get; set; }

        public decimal CurrentAsset { get; set; }

        public decimal AssetInvestorGroup { get; set; }

        public decimal OrderAssetCashLimit { get; set; }

        public string? RegisteredLimit { get; set; }

        public string? LimitType { get; set; }

        public decimal OrderAssetRegLimit { get; set; }

        public string? Limitation { get; set; }

        public decimal OrderLimit { get; set; }

        public decimal NewPercent { get; set; }

        public decimal OverdrawnAsset { get; set; }

        public decimal OrderAsset { get; set; }

        public decimal Expenses { get; set; }

        public decimal Interest { get; set; }

        public string? VPSAccount { get; set; }

        public long? Transnumber { get; set; }

        public decimal AmountInstrument { get; set; }

        public decimal AmountBase { get; set; }

        /// <summary>
        /// Include order from UI
        /// </summary>
        public bool Include { get; set; }

        public string? ErrorCode { get; set; }

        public string? ErrorText { get; set; }

    }
}
