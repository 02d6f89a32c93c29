/*
 * Describes a model portfolio: id, name, group level, description, status and status date, a risk
 * factor, a MiFID client category code that MiFID.GetName can turn into a display name, and an
 * investor, valid from FromDate to ToDate.
 */
namespace BusinessBaseCore.Models
{
    public class ModelPortfolioHeader
    {
        public int ModelPortfolioId { get; set; }

        public string? ModelPortfolioName { get; set; }

        public string? GroupLevel { get; set; }

        public string? Description { get; set; }

        /// <summary>
        /// New, OK
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Nullable, unlike FromDate and ToDate, which hold DateTime.MinValue when never set.
        /// </summary>
        public DateTime? StatusDate { get; set; }

        /// <summary>
        /// 1-7, Low - High
        /// </summary>
        public int? RiskFactor { get; set; }

        /// <summary>
        /// ELIG, PROF, NPRO
        /// </summary>
        public string? MiFIDCode { get; set; }

        public string? Investor { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

    }
}
