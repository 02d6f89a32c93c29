/*
 * Defines a fee scheme with its type, method, selection criteria and period. Percent, fixed and
 * minimum fee and the end date are nullable, so null means unset, while an unset LastExecutionDate
 * is DateTime.MinValue.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class FeeModel
    {
        public string FeeModelName { get; set; }
        public string FeeType { get; set; }
        public string FeeMethod { get; set; }
        public string SelectionCriteria { get; set; }
        public string PeriodType { get; set; }
        public int PeriodCount { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal? FeePercent { get; set; }
        public decimal? FixedFee { get; set; }
        public decimal? MinimumFee { get; set; }
        public DateTime LastExecutionDate { get; set; }
    }
}
