/*
 * Describes one position record, deriving from BaseRecord, with descriptive codes and dates, a few
 * stored amounts and a large set of computed values. Only the first block of properties is written
 * by Dapper.Contrib; every property in the calculated region carries Write(false) and is skipped
 * on insert and update, so those values exist only in memory once filled in. Most calculated
 * amounts come in pairs with Instrument and Base suffixes.
 */
using System;
using Dapper.Contrib.Extensions;
using CommonUtilsCore;

namespace BusinessBaseCore.Models;

    [Serializable()]
    public class Position : BaseRecord
    {
        /// <summary>
        /// Key marks Transnumber as database-generated for Dapper.Contrib, so Insert leaves it out
        /// and returns the new identity; being nullable, it stays null on a record not yet
        /// inserted.
        /// </summary>
        [Key()]
        public Int64? Transnumber {get;set;} 
        public string? Type {get;set;}
        public string? TransType {get;set;}
        public string? Symbol {get;set;}
        public string? SymbolName {get;set;}
        public string? CurrencyCode {get;set;}
        public string? Country {get;set;}
        public string? Module {get;set;}
        public string? ExchangeCode {get;set;}
        public string? Category2 {get;set;}
        public string? Category3 {get;set;}
        public string? Category4 {get;set;}
        public string? Issuer {get;set;}
        public string? Portfolio {get;set;}
        public string? Broker {get;set;}
        public string? Industry {get;set;}
        public string? Sector {get;set;}
        public string? Segment {get;set;}
        public string? AssetClass {get;set;}
        public string? Investor {get;set;}
        public string? InvestorGroup {get;set;}
        public DateTime? ReportStartDate {get;set;}
        public DateTime? ReportEndDate {get;set;}
        /// <summary>
        /// Asset is set to zero explicitly; MarketRate and MarketCurrencyRate have no initialiser
        /// but, as non-nullable decimals, also start at zero.
        /// </summary>
        public decimal Asset {get;set;} = decimal.Zero;
        public decimal MarketRate { get; set; }
        public decimal MarketCurrencyRate { get; set; }


    #region Calculated variables
    /// <summary>
    /// Write(false) keeps this and every later property in the region out of Dapper.Contrib inserts
    /// and updates; AttributeDontSave is a separate marker from CommonUtilsCore applied alongside
    /// it.
    /// </summary>
    [Write(false)]
        [AttributeDontSave()]
        public decimal CostValueInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal CostValueBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal MarketValueInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal MarketValueBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal PortfolioValueBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal PortfolioValueInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal UnrealizedBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal UnrealizedInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal TransAmountInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal TransAmountBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal UnpaidInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal UnpaidBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestPaidInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestPaidBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestAccruedEndInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestAccruedEndBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestAccruedStartInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestAccruedStartBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal RealizedInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal RealizedBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal DividendAndInterestInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal DividendAndInterestBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal ContributionInstrument {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal ContributionBase {get;set;} = decimal.Zero;
        [Write(false)]
        [AttributeDontSave()]
        public decimal InterestRate {get;set;} = decimal.Zero;
        /// <summary>
        /// InvestorName is the only string among the calculated values and starts null.
        /// </summary>
        [Write(false)]
        [AttributeDontSave()]
        public string? InvestorName {get;set;}
        /// <summary>
        /// From here on the calculated values are nullable decimals without initialisers, so they
        /// start null rather than zero; code that sums them must handle null, whereas the decimal
        /// fields above can be added directly.
        /// </summary>
        [Write(false)]
        [AttributeDontSave()]
        public decimal? CostExpensesInstrument {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? CostExpensesBase {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? IncomeAndExpenditureInstrument {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? IncomeAndExpenditureBase {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? PercentWeight {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? ModelWeight {get;set;}
        [Write(false)]
        [AttributeDontSave()]
        public decimal? Difference {get;set;}
    #endregion
}
