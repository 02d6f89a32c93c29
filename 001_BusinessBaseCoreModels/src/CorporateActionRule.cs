/*
 * Describes what one corporate action type does: instrument counts before and after,
 * new-instrument handling, number, rate and cost adjustments, payment, auto-sale, investor and
 * currency changes, and a default rounding rule. It shares the CAType and Module fields with
 * CorporateAction.
 */
namespace BusinessBaseCore.Models
{
    public class CorporateActionRule
    {
        public string CAType { get; set; }
        public int InstrumentsBefore { get; set; }
        public int InstrumentsAfter { get; set; }
        public bool AllowNewInstrument { get; set; }
        public bool FirstNewInstrumentIsTheOld { get; set; }
        public bool HasNumberAdjusting { get; set; }
        public bool HasRateAdjustingRelative { get; set; }
        public bool HasRateAdjustingAbsolute { get; set; }
        public bool HasCostPriceAdjusting { get; set; }
        public bool GeneratePayment { get; set; }
        public bool AutoSaleTransactions { get; set; }
        public bool ChangeInvestor { get; set; }
        public bool ChangeCurrency { get; set; }
        public bool SetNewCurrencyRate { get; set; }
        public string DefaultRoundingRule { get; set; }
        public string Module { get; set; }
    }
}
