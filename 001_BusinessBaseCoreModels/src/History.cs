/*
 * Stores one price rate per symbol and date. Symbol and RateDate form a caller-supplied composite
 * key and Rate is required, while volume, source and the audit dates are optional.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class History
    {

        [ExplicitKeyAttribute]
        [Required]
        public string Symbol { get; set; }
        [ExplicitKeyAttribute]
        [Required]
        public DateTime RateDate { get; set; }
        [Required]
        public decimal Rate { get; set; }
        public bool? Calculated { get; set; }
        public decimal? Volume { get; set; }
        public string Source { get; set; }
        public string Module { get; set; }
        public DateTime? RecordDate { get; set; }
        public DateTime? ChangeDate { get; set; }

    }
}
