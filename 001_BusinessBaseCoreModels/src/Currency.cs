/*
 * Describes a currency keyed by its code, with a name, divisor, weight, link settings and ISO
 * code.
 */
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class Currency
    {
        /// <summary>
        /// ExplicitKey tells Dapper.Contrib that the caller supplies Code, so an insert writes it
        /// instead of expecting a generated key.
        /// </summary>
        [ExplicitKey]
        [Required]
        public string Code { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public decimal Divide { get; set; }
        public decimal Weight { get; set; }
        public string LinkCode { get; set; }
        public string LinkString { get; set; }
        public string LinkType { get; set; }
        public string LinkCurrency { get; set; }
        public string ISOCode { get; set; }
        /// <summary>
        /// Defaults to one rather than zero when it is not set.
        /// </summary>
        public decimal CalculationFactor { get; set; } = decimal.One;
    }

}
