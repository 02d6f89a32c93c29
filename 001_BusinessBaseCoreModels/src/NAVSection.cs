/*
 * Holds the heading labels for the blocks of a NAV statement. Each label is a get-only property
 * that returns a fixed string.
 */
namespace BusinessBaseCore.Models
{
    public static class NAVSection
    {
        /// <summary>
        /// This text differs from NAVDecription.PortfolioValue, which has a leading "=" and a
        /// capital V, so the two cannot be compared as equal.
        /// </summary>
        public static string PortfolioValue { get { return "Portfolio value"; } }
        public static string Cash { get { return "Cash"; } }
        public static string ReceivableAndLiabilities { get { return "Receivable and Liabilities"; } }
        public static string ChargesFeeAndTax { get { return "Charges, fee and tax"; } }
        public static string TotalFundValue { get { return "Total fund value"; } }
    }
}
