/*
 * Groups a fund's advanced-fee type with a list of FeeStep rows, each holding a fee percentage and
 * a profit percentage.
 */
using System.Collections.Generic;

namespace BusinessBaseCore.Models
{
    public class AdvancedFee
    {

        public string FundCode { get; set; }
        public string AdvancedType { get; set; }

        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<FeeStep> FeeSteps { get; set; }
    }

    public class FeeStep
    {
        public string FundCode { get; set; }

        public string TypeCode { get; set; }

        public decimal FeePercent { get; set; }

        public decimal ProfitPercent { get; set; }
    }
}
