/*
 * Describes one limit rule. A nullable Limit value is scoped by any mix of module, investor,
 * portfolio, currency, symbol and issuer filters, with RelativeTo, LimitType and an optional
 * Action code.
 */
namespace BusinessBaseCore.Models
{
    public class Limits
    {
        /// <summary>
        /// Stored as a single-precision float?, unlike the decimal amounts used elsewhere.
        /// </summary>
        public float? Limit { get; set; }

        public string? Module { get; set; }

        public string? InvestorCategory { get; set; }

        public string? Investor { get; set; }

        public string? PortfolioGroup { get; set; }

        public string? Portfolio { get; set; }

        public string? CurrencyCode { get; set; }

        public string? SymbolCategory { get; set; }

        public string? SymbolType { get; set; }

        public string? Company { get; set; }

        public string? Issuer { get; set; }

        public string? Symbol { get; set; }

        public string? RelativeTo { get; set; }

        public string? LimitType { get; set; }

        public int? Action { get; set; }

    }

}
