/*
 * Holds one tax setting: an optional date range, a type, module and item, a float value and a
 * symbol.
 */
using System;


namespace BusinessBaseCore.Models
{
    public class TaxValues
    {
        public DateTime? TaxFromDate { get; set; }
        public DateTime? TaxToDate { get; set; }
        public int? TaxType { get; set; }
        public string Module { get; set; }
        public string TaxItem { get; set; }
        public float? TaxValue { get; set; }
        public string TaxSymbol { get; set; }

    }
}
