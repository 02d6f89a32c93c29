/*
 * Holds one symbol's weight in a model portfolio for a FromDate to ToDate period. PercentWeight
 * and PercentWeightSlider update each other, so either can be edited. Members marked
 * AttributeDontSave carry lookup data such as name, sector and currency, and AllocationTypes
 * supplies the labels stored in AllocationType.
 */
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    public class ModelPortfolioDetails
    {
        private int updateLevel = 0;

        public int ModelPortfolioId { get; set; }

        public string? Symbol { get; set; }

        private decimal percentWeight = 0;
        /// <summary>
        /// Setting the weight also sets the slider to the weight times 100, truncated toward zero:
        /// 12.345 gives 1234.
        /// </summary>
        public decimal PercentWeight
        {
            get
            {
                return percentWeight;
            }
            set
            {
                percentWeight = value;
                percentWeightSlider = (int)(value * 100);
            }
        }

        private int percentWeightSlider = 0;
        [AttributeDontSave]
        public int PercentWeightSlider
        {
            get
            {
                return percentWeightSlider;
            }
            set
            {
                percentWeightSlider = value;
                percentWeight = Math.Round((decimal)value / 100, 2);
            }
        }

        public bool FixedWeight { get; set; }

        public decimal LastRate { get; set; }

        public string? AllocationType { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        #region Don't save to database

        [AttributeDontSave]
        public string? SymbolName { get; set; }

        [AttributeDontSave]
        public string? Sector { get; set; }

        [AttributeDontSave]
        public string? AssetClass { get; set; }

        [AttributeDontSave]
        public string? CurrencyCode { get; set; }

        [AttributeDontSave]
        public string? Country { get; set; }

        [AttributeDontSave]
        public string? Module { get; set; }

        #endregion

    }

    /// <summary>
    /// Label texts for ModelPortfolioDetails.AllocationType; ManualChange stores the text "Manual
    /// Changed".
    /// </summary>
    public static class AllocationTypes
    {
        public static string InitialAllocation = "Initial Allocation";
        public static string ManualChange = "Manual Changed";
        public static string Rebalanced = "Rebalanced";
    }
}
