/*
 * Models a trade order lot: identification, price and quantity inputs, currency, expenses, broker,
 * allocation settings and status. DataAnnotations limit keys, required fields and string lengths.
 * OrderPrice picks the price to use from OrderType, and PriceDivide gives 100 for bonds and 1
 * otherwise, based on the unsaved Module. QuantityTypes, OneOrderPer and AllocationMethods hold
 * the string values for the members of the same names.
 */
using CommonUtilsCore;
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models
{
    public class Order
    {
        #region Order identification

        /// <summary>
        /// Autonummer
        /// </summary>
        [Key]
        [Required]
        public int? OrderNumber { get; set; }

        /// <summary>
        /// Autonummer
        /// </summary>
        [Key]
        [Required]
        public int? LotNumber { get; set; }

        /// <summary>
        /// MaxLength caps lengths when the model is validated: Investor, Portfolio, Symbol,
        /// QuantityType, OneOrderPer, Broker and OrderMethod take 15, Side and DurationCode 10,
        /// OrderType, AllocationMethod and OrderStatus 30, and CurrencyCode 5.
        /// </summary>
        [MaxLength(15)]
        public string? Investor { get; set; }

        [MaxLength(15)]
        public string? Portfolio { get; set; }

        [MaxLength(15)]
        [Required]
        public string? Symbol { get; set; }

        [MaxLength(10)]
        [Required]
        public string? Side { get; set; }

        #endregion

        #region Order data

        [MaxLength(30)]
        [Required]
        public string? OrderType { get; set; }

        public decimal? LastPrice { get; set; }

        public decimal? LimitPrice { get; set; }

        public decimal? StopPrice { get; set; }

        /// <summary>
        /// A percentage, not a fraction: OrderPrice divides it by 100, so 5 means 5 percent.
        /// </summary>
        public decimal? StopPercent { get; set; }
        /// <summary>
        /// This is used when the order type is Limit.
        /// Set the order MAX untill case.
        /// </summary>
        public DateTime? LimitEndTime { get; set; }

        [MaxLength(10)]
        public string? DurationCode { get; set; }

        [MaxLength(15)]
        public string? QuantityType { get; set; }

        public decimal? Quantity { get; set; }

        public decimal? AmountBase { get; set; }

        public decimal? AmountInstrument { get; set; }

        [MaxLength(5)]
        public string? CurrencyCode { get; set; }

        /// <summary>
        /// Unlike the other amounts it is not nullable, so it is 0 until set.
        /// </summary>
        public decimal CurrencyRate { get; set; }

        public decimal? Expenses { get; set; }

        public bool FixedExpenses { get; set; }

        [MaxLength(15)]
        public string? OneOrderPer { get; set; }

        [MaxLength(15)]
        public string? Broker { get; set; }

        [MaxLength(15)]
        public string? OrderMethod { get; set; }

        public decimal? TargetPercent { get; set; }

        [MaxLength(30)]
        public string? AllocationMethod { get; set; }

        public bool IncludeExistingAsset { get; set; }

        public bool SwitchSide { get; set; }
        #endregion

        #region Order status
        #region Order status
        [MaxLength(30)]
        public string? OrderStatus { get; set; }
        #endregion
        #endregion

        #region Derived functions

        /// <summary>
        /// Must be set before PriceDivide is read; left null, PriceDivide returns 1 even for a
        /// bond.
        /// </summary>
        [AttributeDontSave]
        public string? Module { get; set; }

        /// <summary>
        /// Order price, used to calculate assets
        /// </summary>
        [AttributeDontSave]
        public decimal OrderPrice
        {
            // Limit and stop-limit orders use LimitPrice, then LastPrice, then 0. A trailing stop
            // raises the last price by StopPercent: 200 with 5 gives 200 × 1.05 = 210. Every other
            // type, including a null OrderType, uses the last price. Each of these passes through
            // Parse.ParseDecimal on its string form.
            get
            {
                if (OrderType == OrderTypes.LimitOrder || OrderType == OrderTypes.StopLimitOrder)
                    return LimitPrice ?? LastPrice ?? 0;
                else
                    if (OrderType == OrderTypes.TrailingStopOrder)
                {
                    decimal ltPrice = Parse.ParseDecimal(LastPrice?.ToString());
                    decimal sPer = Parse.ParseDecimal(StopPercent?.ToString()) / 100;
                    return ltPrice * (1 + sPer);
                }
                else
                    return Parse.ParseDecimal(LastPrice?.ToString());
            }
        }

        /// <summary>
        /// Devide to get correct price factor
        /// </summary>
        [AttributeDontSave]
        public decimal PriceDivide
        {
            // Callers divide prices by this value: for a bond, 98.5 becomes 0.985, while other
            // modules are left unchanged.
            get
            {
                if (Module == Modules.Bonds)
                    return 100;
                else
                    return 1;
            }
        }

        #endregion
    }

    /// <summary>
    /// Values stored in Order.QuantityType.
    /// </summary>
    public static class QuantityTypes
    {
        public static string Amount = "Amount";
        public static string Quantity = "Quantity";
        public static string TargetPercent = "TargetPercent";
    }

    /// <summary>
    /// Values stored in Order.OneOrderPer.
    /// </summary>
    public static class OneOrderPer
    {
        public static string Investor = "Investor";
        public static string InvestorGroup = "Investor Group";
        public static string Advisor = "TargetPercent";
    }

    /// <summary>
    /// Values stored in Order.AllocationMethod: by market value, cash or asset at investor or
    /// investor-group level, or in equal shares.
    /// </summary>
    public static class AllocationMethods
    {
        public static string InvestorMarketValue = "Investor market value";
        public static string InvestorGroupMarketValue = "Investor Group market value";
        public static string InvestorCash = "Investor cash";
        public static string InvestorGroupCash = "Investor Group cash";
        public static string InvestorAsset = "Investor Asset";
        public static string InvestorGroupAsset = "Investor Group Asset";
        public static string EqualShares = "Equal Shares";
    }
}
