/*
 * Maps one PaymentPlan row: the instalment due for Symbol on PaymentDate, with a flag for whether
 * interest is paid and one for keeping the same instalment until the next plan.
 */
using Dapper.Contrib.Extensions;
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models
{
    [Table("PaymentPlan")]
    public class PaymentPlanItem
    {
        /// <summary>
        /// Symbol and PaymentDate are both ExplicitKey, so Dapper.Contrib expects the caller to
        /// supply the pair that identifies the row.
        /// </summary>
        [ExplicitKey]
        public string? Symbol { get; set; }

        [ExplicitKey]
        public DateTime PaymentDate { get; set; }

        public decimal Instalment { get; set; }

        public bool InterestPay { get; set; }

        public bool SameInstalmentUntilNextPlan { get; set; }
    }
}
