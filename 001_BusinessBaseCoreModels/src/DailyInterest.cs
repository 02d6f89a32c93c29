/*
 * Records a fund's interest for one date and bank account, both in its currency and as a base
 * amount with a market currency rate. The three decimals start at zero, and the class extends
 * BaseRecord.
 */
using CommonUtilsCore;
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    [Serializable]
    public class DailyInterest : BaseRecord
    {
        public string FundCode { get; set; }
        public DateTime InterestDate { get; set; }
        public decimal InterestAmount { get; set; } = 0M;
        public string BankAccount { get; set; }
        public string CurrencyCode { get; set; }
        public string ChangeCode { get; set; }
        public decimal InterestAmountBase { get; set; } = 0M;
        public decimal MarketCurrencyRate { get; set; } = 0M;
    }
}
