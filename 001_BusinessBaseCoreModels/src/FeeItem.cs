/*
 * Holds one investor's fee line for a period: current and previous market values and fee dates,
 * contribution, profit, period and fee amounts, currency and investment account. The Include flag
 * defaults to false.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class FeeItem
    {
        public string Investor { get; set; }
        public bool Include { get; set; }
        public DateTime FeeDate { get; set; }
        public decimal MarketValue { get; set; }
        public decimal PreviousMarketValue { get; set; }
        public DateTime PreviousFeeDate { get; set; }
        public decimal Contribution { get; set; }
        public decimal Profit { get; set; }
        public decimal PeriodAmount { get; set; }
        public decimal FeeAmount { get; set; }
        public string Currency { get; set; }
        public string InvestmentAccount { get; set; }
    }
}
