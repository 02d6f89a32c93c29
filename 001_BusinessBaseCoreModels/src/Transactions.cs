/*
 * Models a portfolio trade row stored in the ProTransactions table, the link rows in ProTransLink
 * that tie a sale to its buys, and the string codes that classify them. Transactions is mapped by
 * Dapper.Contrib: every ordinary property is written on insert and update. The computed and lookup
 * figures in the view region are marked Write(false), so they exist in memory only. HasRealization
 * derives a flag from Type and Number, and Clone makes shallow copies. TransTypes.GetTableType
 * turns a module, type and transaction type into a single target name through an ordered chain of
 * checks where the first match wins.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using CommonUtilsCore;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Table binds the class to ProTransactions for Dapper.Contrib; without it the library would
    /// derive its own table name from the class name.
    /// </summary>
    [Serializable]
    [Table("ProTransactions")]
    public class Transactions : ICloneable
    {
        //Transnumber Should be Explicit due to exchanging Transnumber in some queries    
        [Browsable(true), ExplicitKey, Required]
        public long? Transnumber { get; set; }

        /// <summary>
        /// MaxLength(50) is validation metadata only: longer symbols fail validation, but nothing
        /// in this class truncates them.
        /// </summary>
        [Browsable(true), MaxLength(50)]
        public string Symbol { get; set; }

        public string Investor { get; set; }

        [Browsable(true)] public decimal? Rate { get; set; }

        [Browsable(true)] public decimal? Number { get; set; }

        [Browsable(true)] public decimal? Rest { get; set; }

        public string Broker { get; set; }

        public decimal? Expenses { get; set; }

        public bool? Include { get; set; }

        public decimal? InterestPay { get; set; }

        /// <summary>
        /// TradeDate is the only non-nullable date among the stored fields, so an unset value is
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime TradeDate { get; set; }

        public DateTime? SettlementDate { get; set; }

        public string CurrencyTrade { get; set; }

        public decimal? CurrencyRate { get; set; }

        public string Portfolio { get; set; }

        public string Adviser { get; set; }
        public string Activity { get; set; }
        public string Strategy { get; set; }
        public string InvestmentAccount { get; set; }
        public string VPSAccount { get; set; }
        public long? HasOption { get; set; }
        /// <summary>
        /// Approved and Paid are bool here, whereas ShareholderTransaction stores its Approved and
        /// Paid as long?, so values cannot be copied between the two types without conversion.
        /// </summary>
        public bool Approved { get; set; }
        public DateTime? PayDate { get; set; }
        public bool Paid { get; set; }
        public decimal? WithHoldingTax { get; set; }
        public string GeneralLedgerVoucher { get; set; }
        public decimal? OriginalRateBuy { get; set; }
        public DateTime? OriginalBuyDate { get; set; }
        public decimal? OriginalBrokerage { get; set; }
        public decimal? OriginalCurrencyRateBuy { get; set; }
        public long? TransnumberBuy { get; set; }
        public decimal? RateBuy { get; set; }
        public decimal? ExpensesBuy { get; set; }
        public decimal? InterestPayBuy { get; set; }
        public DateTime? BuyDate { get; set; }
        public decimal? CurrencyRateBuy { get; set; }
        public bool AverageBooking { get; set; }
        public decimal? AverageRate { get; set; }
        public decimal? AverageExpenses { get; set; }
        public decimal? AverageCurrencyRate { get; set; }
        public decimal? Rep_AccruedStart { get; set; }
        public decimal? Rep_AccruedEnd { get; set; }
        public decimal? Rep_PaidInterest { get; set; }
        public decimal? Rep_AccruedPeriod { get; set; }
        public decimal? MarketRate { get; set; }
        public string Type { get; set; }
        public decimal? Borrow { get; set; }
        public DateTime? CloseDate { get; set; }
        public string Reference { get; set; }
        public string TransType { get; set; }
        public DateTime? InterestOpenDate { get; set; }
        public decimal? ContractFactor { get; set; }
        public decimal? Duration { get; set; }
        public decimal? Rep_DealDateAccruedEnd { get; set; }
        public decimal? Clearing { get; set; }
        public decimal? ClearingBuy { get; set; }
        public string Source { get; set; }
        public DateTime? ChangeDate { get; set; }
        public DateTime? RecordDate { get; set; }
        public string Instrument { get; set; }
        public long? OriginalTransnumber { get; set; }
        public long? OriginalTransnumberBuy { get; set; }
        public string InterestCode { get; set; }
        public string TextField { get; set; }
        public string Description { get; set; }
        public long? SourceTransnumber { get; set; }
        public long? IncludeInProfit { get; set; }
        public long? TransactionId { get; set; }
        public long? TransactionIdRef { get; set; }
        public string RecordType { get; set; }
        public bool Closed { get; set; }
        public bool Exercised { get; set; }
        public decimal? PayCurrencyRate { get; set; }
        public string GeneralLedgerVoucher2 { get; set; }
        public DateTime? ExerciseDate { get; set; }
        public DateTime? TradeTime { get; set; }
        public string TransactionIdType { get; set; }
        public bool IsISKTaxed { get; set; }
        /// <summary>
        /// ClosedNumber and OpenedNumber are stored columns here, since they lack Write(false),
        /// while ShareholderTransaction treats its fields of the same names as unsaved computed
        /// values.
        /// </summary>
        public decimal? ClosedNumber { get; set; }
        public decimal? OpenedNumber { get; set; }
        public decimal? Brokerage { get; set; }
        public decimal? ExtraCost { get; set; }
        public decimal? TransFee { get; set; }
        public decimal? TradeFee { get; set; }
        public decimal? RegionalFee { get; set; }
        public decimal? CouponTax { get; set; }
        public decimal? WithHoldingTaxPct { get; set; }
        public decimal? CouponTaxPct { get; set; }
        public long? RefNo { get; set; }
        public string Counterpart { get; set; }
        public string CountryCode { get; set; }
        public long? PaymentCode { get; set; }
        public long? TransGroupId { get; set; }
        public DateTime? SystemDate { get; set; }
        public string LinkedSymbol { get; set; }
        public bool UnknownRate { get; set; }
        public decimal? PaidAmount { get; set; }
        public bool Reinvested { get; set; }
        public long? CAID { get; set; }

        #region -----Fields to present on view from relations

        //---These fields are not to be saved on database...

        [Write(false), AttributeDontSave]
        public decimal AggrNumber { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AverageCostTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AverageCostLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal CostExpensesTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AggrCostTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AggrCostLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AggrExpensesLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AggrExpensesTrans { get; set; }

        [Write(false), AttributeDontSave]
        [Browsable(true)] public decimal SoldNumber { get; set; }

        [Write(false), AttributeDontSave]
        public decimal RateFactor { get; set; }

        [Write(false), AttributeDontSave]
        [Browsable(true)] public decimal AvailableNumber { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldCostPriceTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldCostPriceLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AvailableCostPriceTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AvailableCostPriceLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldCostExpensesTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldCostExpensesLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldResultTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldResultLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AvailableCostExpensesTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AvailableCostExpensesLocal { get; set; }

        /// <summary>
        /// SoldAmountLocal, SoldAmountTrans, AmountTrans and AmountLocal have no counterpart in
        /// ShareholderTransaction, which otherwise repeats most of these computed names.
        /// </summary>
        [Write(false), AttributeDontSave]
        public decimal SoldAmountLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldAmountTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AmountTrans { get; set; }

        [Write(false), AttributeDontSave]
        public decimal AmountLocal { get; set; }

        [Write(false), AttributeDontSave]
        public decimal SoldAgio { get; set; }

        /// <summary>
        /// HasRealization is computed on every read from Type and Number and is never stored.
        /// </summary>
        [Write(false), AttributeDontSave]
        public bool HasRealization

        {
            get
            {
                // True only when Number is negative and Type equals Sale or Buy exactly; string
                // equality is ordinal and case-sensitive, so SELL or BUY do not match. Example:
                // Type Sale with Number -100 gives true, with Number 100 gives false, and a null
                // Number gives false because a lifted comparison with null is false.
                if ((Type == TransTypes.Sale && Number < 0) || (Type == TransTypes.Buy && Number < 0))
                    return true;

                return false;
            }
            // The setter discards any value, so assigning HasRealization, for example from a
            // deserializer or a binding, has no effect.
            set { }
        }


        /// <summary>
        /// SaleTransLink starts as null; Clone copies the reference, so an original and its clone
        /// share one list, and a link added through either shows in both.
        /// </summary>
        [Write(false), AttributeDontSave]
        public System.Collections.Generic.List<TransLink> SaleTransLink { get; set; }

        [Write(false), AttributeDontSave]
        public decimal CurrencyDivide { get; set; }

        /// <summary>
        /// These lookup strings are null until set and, being Write(false), are never written back
        /// to ProTransactions.
        /// </summary>
        [Write(false), AttributeDontSave]
        public string SymbolName { get; set; }

        [Write(false), AttributeDontSave]
        public string Module { get; set; }

        [Write(false), AttributeDontSave]
        public string Sector { get; set; }

        [Write(false), AttributeDontSave]
        public string CurrencyCode { get; set; }

        [Write(false), AttributeDontSave]
        public string Country { get; set; }

        [Write(false), AttributeDontSave]
        public string Category2 { get; set; }

        [Write(false), AttributeDontSave]
        public string Category3 { get; set; }

        [Write(false), AttributeDontSave]
        public string Category4 { get; set; }

        [Write(false), AttributeDontSave]
        public string ExchangeCode { get; set; }

        [Write(false), AttributeDontSave]
        public string Issuer { get; set; }

        [Write(false), AttributeDontSave]
        public string Industry { get; set; }

        [Write(false), AttributeDontSave]
        public string Segment { get; set; }

        /// <summary>
        /// MemberwiseClone returns a shallow copy: value fields are copied and strings are
        /// immutable, but SaleTransLink still points at the same list. The result is typed object
        /// and must be cast back to Transactions.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

    }
    /// <summary>
    /// Mapped to ProTransLink. Key marks AutoID as a database-generated identity that
    /// Dapper.Contrib leaves out of inserts, while ExplicitKey marks Transnumber and TransnumberBuy
    /// as values the caller sets.
    /// </summary>
    [Table("ProTransLink")]
    public class TransLink
    {
        [Dapper.Contrib.Extensions.Key]
        public long AutoID { get; set; }
        [ExplicitKey]
        public long Transnumber { get; set; }
        [ExplicitKey]
        public long TransnumberBuy { get; set; }
        public DateTime TradeDate { get; set; }
        public decimal Number { get; set; }
        public string TransLinkType { get; set; }
    }
    /// <summary>
    /// These are the same eight codes as ShareholderTransLinkTypes, value for value.
    /// </summary>
    public static class TransLinkTypes
    {
        public static string FIFOInvestorInternal { get { return "FIFO-INV-INT"; } }
        public static string FIFOInvestorExternal { get { return "FIFO-INV-EXT"; } }
        public static string AverageInvestorInternal { get { return "AVG-INV-INT"; } }
        public static string AverageInvestorExternal { get { return "AVG-INV-EXT"; } }
        public static string FIFOInvestorGroupInternal { get { return "FIFO-GRP-INT"; } }
        public static string FIFOInvestorGroupExternal { get { return "FIFO-GRP-EXT"; } }
        public static string AverageInvestorGroupInternal { get { return "AVG-GRP-INT"; } }
        public static string AverageInvestorGroupExternal { get { return "AVG-GRP-EXT"; } }
    }

    /// <summary>
    /// Mixed-case Buy and Sale and upper-case BUY and SELL are distinct values under string
    /// equality; GetTableType checks transType against Dividend and Interest, but checks type
    /// against BUY and SELL.
    /// </summary>
    public static class TransTypes
    {
        public static string Buy = "Buy";
        public static string Sale = "Sale";
        public static string Dividend = "Dividend";
        public static string Interest = "Interest";
        public static string Deposits = "Deposits";
        public static string BUY = "BUY";
        public static string SELL = "SELL";
        public static string Manual = "Manual";
        public static string CurrHedge = "CurrHedge";
        public static string Fee = "Fee";

        /// <summary>
        /// Branches are tested top to bottom and the first match wins, so the narrower
        /// Stocks-with-Dividend and Bonds-with-Interest cases must stay ahead of the general
        /// Stocks-or-Bonds branch. An unknown module falls through every branch and yields an empty
        /// string.
        /// </summary>
        public static string GetTableType(string module, string type, string transType)
        {
            string retVal = "";
            // A stock dividend maps to Dividend whatever type holds.
            if (module == Modules.Stocks && transType == Dividend)
            {
                retVal = Dividend;
            }
            else if (module == Modules.Bonds && transType == Interest)
            {
                retVal = Interest;
            }
            else if (module == Modules.Stocks || module == Modules.Bonds)
            {
                retVal = Parse.LeftBut(module, 1) + type;
            }
            else if (module == Modules.Derivat)
            {
                // Every Derivat call ends here with the fixed name OptionDeals, whatever type and
                // transType hold.
                retVal = "OptionDeals";
            }
            else if (module == Modules.Forex)
            {
                // Forex appends transType, so transType Buy gives ForexBuy.
                retVal = "Forex" + transType;
            }
            else if ((module == Modules.Fund) && (type == BUY || type == SELL))
            {
                // Fund with type BUY gives ShareholderBUY and SELL gives ShareholderSELL; only the
                // upper-case codes match, so Buy or Sale fall through to the next branch.
                retVal = "Shareholder" + type;
            }
            else if (module == Modules.Fund && type != BUY && type != SELL)
            {
                // Any other Fund type is appended after a hyphen, so Fee gives FundTrans-Fee; a
                // null type gives FundTrans-, because concatenating null adds nothing.
                retVal = "FundTrans-" + type;
            }
            else if (module == Modules.Derivat)
            {
                retVal = "OptionDeals-" + type;
            }
            else if (module == Modules.Money)
            {
                // Money always maps to Deposits, regardless of type and transType.
                retVal = "Deposits";
            }
            return retVal;
        }
    }
    
}
