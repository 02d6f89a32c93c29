/*
 * Defines the data for a corporate action and for its execution. CorporateAction holds one
 * action's parameters: type, dates, from and to symbols, currencies and investors, rate and user
 * factors, and a rounding rule. CorporateActionType and CorporateActionRoundingRules give the
 * string values for types and rounding rules. CorporateActionResult reports counts and an error
 * message after execution. CorporateActionPreview holds one investor's before-and-after view of a
 * position.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class CorporateAction
    {
        public string Module { get; set; }

        public DateTime CADate { get; set; }
        public DateTime? PayDate { get; set; }
        public string CAType { get; set; }
        public long CAID { get; set; }
        public int CAOrdinal { get; set; }
        public string FromSymbol { get; set; }
        public string ToSymbol { get; set; }
        public decimal RateFactor { get; set; }
        public decimal RateChange { get; set; }
        public string FromCurrency { get; set; }
        public string ToCurrency { get; set; }
        public decimal UserFactor1 { get; set; }
        public decimal UserFactor2 { get; set; }
        public decimal UserFactor3 { get; set; }
        public decimal UserFactor4 { get; set; }
        public decimal NewRate { get; set; }
        public decimal NewCurrencyRate { get; set; }
        public string RoundingRule { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool Executed { get; set; }
        public decimal RoundUpLimit { get; set; }
        public string FromInvestor { get; set; }
        public string ToInvestor { get; set; }
        public bool Deactivated { get; set; }
        public decimal WithholdingTax { get; set; }
        public bool ExtraordinaryPayment { get; set; }
    }

    public static class CorporateActionType
    {
        /// <summary>
        /// Type values are plain text compared as strings. Symbol and SymbolChanging hold the same
        /// text, so either one matches the same stored type.
        /// </summary>
        public static string Adjusting = "Adjusting";
        public static string Merging = "Merging";
        public static string Demerging = "Demerging";
        public static string SubscriptionRight = "Subscription Right";
        public static string BonusIssue = "Bonus Issue";
        public static string UpDownWriting = "Up/Down Writing";
        public static string Symbol = "Symbol Changing";
        public static string SymbolChanging = "Symbol Changing";
        public static string CurrencyChanging = "Currency Changing";
        public static string Redemption = "Redemption";
        public static string Dividend = "Dividend";
        public static string Interest = "Interest";
        public static string InvestorMerging = "Investor Merging";
        public static string InvestorDemerging = "Investor Demerging";
        public static string Borrow = "Borrow";
        public static string LendOut = "Lend Out";
        public static string Payback = "Payback";

    }

    public static class CorporateActionRoundingRules
    {
        /// <summary>
        /// These are plain strings, and RoundingRule on CorporateAction is a string too, so nothing
        /// here limits it to these three values.
        /// </summary>
        public static string Actual = "Actual";
        public static string Down = "Down";
        public static string Up = "Up";
    }

    public class CorporateActionResult
    {
        public bool ExecutedOK;
        public int AutoSoldTransactions;
        public int NewBuyTransactions;
        public bool IsAlreadyExecuted;
        public int DeletedExecutedTransactions;
        public int DeletedCARecords;
        /// <summary>
        /// Starts empty rather than null, so the message can be read or appended to without a null
        /// check.
        /// </summary>
        public string ErrorMessage = "";
    }
    [Serializable]
    public class CorporateActionPreview : ICloneable
    {
        public bool Include { get; set; }
        public string Investor { get; set; }    
        public string FromSymbol { get; set; }
        public string ToSymbol { get; set; }
        /// <summary>
        /// Each Old/New pair gives one figure before and after the action: asset, rate, currency,
        /// currency rate, expenses and cost value.
        /// </summary>
        public decimal OldAsset { get; set; }
        public decimal NewAsset { get; set; }
        public decimal OldRate { get; set; }
        public decimal NewRate { get; set; }
        public string OldCurrency { get; set; }
        public string NewCurrency { get; set; }
        public decimal OldCurrencyRate { get; set; }
        public decimal NewCurrencyRate { get; set; }
        public decimal OldExpenses { get; set; }
        public decimal NewExpenses { get; set; }
        public decimal OldCostValue { get; set; }
        public decimal NewCostValue { get; set; }
        public decimal CashPayment { get; set; }
        public string InvestmentAccount { get; set; }
        public bool Executed { get; set; }
        /// <summary>
        /// New previews start with Include set to true, and every other member keeps its default.
        /// </summary>
        public CorporateActionPreview()
        {
            this.Include = true;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every member is a value type or an immutable
        /// string, so the copy can be changed without affecting the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
