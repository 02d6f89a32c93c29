/*
 * Holds the master data of one fund and is marked serializable. It covers identity and type codes,
 * unit and amount limits, currency, dealer, brokerage, rates, management and institute details,
 * fees, interest, dividend, risk, performance, tax and export settings. Most numeric and date
 * members are nullable, so a value that is not present stays null, while the bool flags default to
 * false. FundName is the only member carrying AttributeDontSave.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    [Serializable]
    public class Fund
    {
        [AttributeDontSave]
        public string FundName { get; set; }
        public string ShortCode { get; set; }
        public string Type { get; set; }
        public string CompanyNumber { get; set; }
        public string RateCode { get; set; }
        public decimal? Nominal { get; set; }
        public long? Partial { get; set; }
        public decimal? MinimumUnit { get; set; }
        public decimal? MinimumAmount { get; set; }
        public string CurrencyCode { get; set; }
        public string Dealer { get; set; }
        public long? Payment { get; set; }
        public long? Reminder { get; set; }
        public long? BankDays { get; set; }
        /// <summary>
        /// Brokerage comes as new and out figures, each with a management variant, plus a yearly
        /// figure, a date and a number per year.
        /// </summary>
        public decimal? BrokerageNew { get; set; }
        public decimal? ManagementBrokerageNew { get; set; }
        public decimal? BrokerageOut { get; set; }
        public decimal? ManagementBrokerageOut { get; set; }
        public decimal? BrokerageYear { get; set; }
        public DateTime? BrokerageDate { get; set; }
        public decimal? BrokerageNumberPerYear { get; set; }
        public long? DecimalPart { get; set; }
        public long? DecimalRate { get; set; }
        /// <summary>
        /// YearRate3112, YearRate0101 and YearRate are separate nullable decimals, and none of them
        /// is derived from another here.
        /// </summary>
        public decimal? YearRate3112 { get; set; }
        public decimal? YearRate0101 { get; set; }
        public decimal? Rate { get; set; }
        public DateTime? RateDate { get; set; }
        public decimal? InterestRate { get; set; }
        public string ManagementCode { get; set; }
        public string ManagementCompanyNumber { get; set; }
        public string AttentionPerson { get; set; }
        public decimal? SaleLimit { get; set; }
        public decimal? SaleLimitCharge { get; set; }
        public decimal? SaleLimitBook { get; set; }
        public decimal? SaleLimitAmount { get; set; }
        public decimal? PreformanceFee { get; set; }
        public string InstituteNumber { get; set; }
        public string InstituteType { get; set; }
        public string TypeCode { get; set; }
        public long? MimimumOnlyFirstTrans { get; set; }
        public bool AdvancedBrokerage { get; set; }
        /// <summary>
        /// Admin fee, interest, dividend and custody fee each keep a year amount and a today
        /// amount. Interest and dividend also have a previous date, and PreviousRateDate sits
        /// beside the admin fee.
        /// </summary>
        public decimal? AdminFeeAmountYear { get; set; }
        public decimal? AdminFeeAmountToday { get; set; }
        public DateTime? PreviousRateDate { get; set; }
        public decimal? InterestAmountYear { get; set; }
        public decimal? InterestAmountToday { get; set; }
        public DateTime? PreviousInterestDate { get; set; }
        /// <summary>
        /// RiskAmount, RiskDate and RiskHistory belong together, and RiskHistory is a plain string.
        /// </summary>
        public decimal? RiskAmount { get; set; }
        public DateTime? RiskDate { get; set; }
        public string RiskHistory { get; set; }
        /// <summary>
        /// PerformanceFund and PerformanceTotal are nullable decimals, while the
        /// CalculatePerformance switch further down is a plain bool.
        /// </summary>
        public decimal? PerformanceFund { get; set; }
        public decimal? PerformanceTotal { get; set; }
        public string IndexFund { get; set; }
        public long? IncDividend { get; set; }
        public DateTime? PreviousDividendDate { get; set; }
        public decimal? DividendAmountYear { get; set; }
        public decimal? DividendAmountToday { get; set; }
        public string MinimumAccount { get; set; }
        public string DividendAccount { get; set; }
        public string InvestmentAccount { get; set; }
        public bool CalculatePerformance { get; set; }
        public string AutoPaymentID { get; set; }
        public string FileName { get; set; }
        public long? ExactDate { get; set; }
        public string TransferAccount { get; set; }
        public decimal? CustodyFeeYear { get; set; }
        public decimal? CustodyFeeAmountYear { get; set; }
        public decimal? CustodyFeeAmountToday { get; set; }
        public DateTime? OpenDate { get; set; }
        public decimal? YearRate { get; set; }
        /// <summary>
        /// DeferredTax, LossCarryforward and TaxOnProfitPercent form the tax settings.
        /// </summary>
        public bool DeferredTax { get; set; }
        public decimal? LossCarryforward { get; set; }
        public decimal? TaxOnProfitPercent { get; set; }
        public long? AccruedPreviousDate { get; set; }
        /// <summary>
        /// ExportToCustodian, LastExportDate, SendMailToExchange and MailSubject hold the export
        /// and mail settings.
        /// </summary>
        public string ExportToCustodian { get; set; }
        public DateTime? LastExportDate { get; set; }
        public bool IsFundManager { get; set; }
        public string FundClassification { get; set; }
        public bool SendMailToExchange { get; set; }
        public string MappingID { get; set; }
        public string CID { get; set; }
        public string MailSubject { get; set; }

    }

}
