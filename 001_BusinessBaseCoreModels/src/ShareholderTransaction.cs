/*
 * Defines the in-memory shape of a fund shareholder transaction and the pieces used to relate
 * sales to earlier purchases. ShareholderTransaction extends BaseRecord with nullable stored
 * values, where null means no value is present rather than zero. A block of computed figures for
 * display follows, and these sit outside the save path. ShareholderTransLink pairs a sale
 * transnumber with a buy transnumber and a unit count, and a transaction gathers these links in
 * SaleTransLink. ShareholderTransLinkTypes supplies the fixed text codes that name each linking
 * method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CommonUtilsCore;
using DBConnectionCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Serializable opts the type into .NET runtime serialization; unlike Transactions, the class
    /// carries no Dapper.Contrib Table or key attributes.
    /// </summary>
    [Serializable]
    public class ShareholderTransaction: BaseRecord
    {
        /// <summary>
        /// Transnumber is nullable, so code reading it has to handle null as well as real numbers
        /// instead of treating 0 as missing.
        /// </summary>
        public long? Transnumber { get; set; }
        public string FundCode { get; set; }
        public string TransType { get; set; }
        public string Investor { get; set; }
        public string Dealer { get; set; }
        public string Reference { get; set; }
        public DateTime? DealDate { get; set; }
        public DateTime? SettlementDate { get; set; }
        public decimal? UnitNumber { get; set; }
        public decimal? BlockedUnits { get; set; }
        public string BlockedDescription { get; set; }
        public decimal? Rate { get; set; }
        public decimal? IncInterest { get; set; }
        public decimal? IncDividend { get; set; }
        public decimal? Correction { get; set; }
        public decimal? Value { get; set; }
        public decimal? Cost { get; set; }
        public decimal? BankCost { get; set; }
        public decimal? TotalAmount { get; set; }
        public string Description { get; set; }
        public string BankAccount { get; set; }
        public long? Paid { get; set; }
        public decimal? DealerAmount { get; set; }
        public long? DealerPaid { get; set; }
        public string GeneralLedgerVoucher { get; set; }
        public decimal? DealerCharge { get; set; }
        public decimal? ManagementCharge { get; set; }
        public decimal? FundCharge { get; set; }
        public decimal? PerformanceCharge { get; set; }
        public long? Printed { get; set; }
        public long? PrintedBookKeeping { get; set; }
        public decimal? CurrencyRate { get; set; }
        public decimal? BuyRate { get; set; }
        public decimal? BuyCurrencyRate { get; set; }
        public decimal? BuyBrokerage { get; set; }
        public long? Allotment { get; set; }
        public long? Reinvested { get; set; }
        public decimal? TotalHoldingsInFund { get; set; }
        public long? Approved { get; set; }
        public string Adviser { get; set; }
        public string ImportCode { get; set; }
        public DateTime? ChangeDate { get; set; }
        public DateTime? RecordDate { get; set; }
        public DateTime? DealTime { get; set; }
        public string GeneralLedgerVoucher2 { get; set; }
        public decimal? PayCurrencyRate { get; set; }
        public long? Heritage { get; set; }
        public decimal? OriginalRate { get; set; }
        public string Status { get; set; }
        public string HeritageType { get; set; }
        public long? HeritageBuyTransnumber { get; set; }
        public DateTime? OriginalBuyDate { get; set; }
        public decimal? OriginalBuyCost { get; set; }
        public decimal? OriginalBuyCurrencyRate { get; set; }
        public string Portfolio { get; set; }
        /// <summary>
        /// These three flags are plain bool, so they default to false and, unlike the nullable
        /// fields above, can never read as unknown.
        /// </summary>
        public bool FixedUnits { get; set; }
        public bool FixedCost { get; set; }
        public bool FixedAmount { get; set; }


        #region -----Fields to present on view from relations

        //---These are not to be saved to database...

        [AttributeDontSave]
        public decimal? OpenedNumber { get; set; }

        [AttributeDontSave]
        public decimal? ClosedNumber { get; set; }

        /// <summary>
        /// From AggrNumber on, the computed figures are non-nullable decimals, so a new instance
        /// reports 0 for each until code assigns it, whereas OpenedNumber and ClosedNumber stay
        /// null.
        /// </summary>
        [AttributeDontSave]
        public decimal AggrNumber { get; set; }

        [AttributeDontSave]
        public decimal AverageCostTrans { get; set; }

        [AttributeDontSave]
        public decimal AverageCostLocal { get; set; }

        [AttributeDontSave]
        public decimal CostExpensesTrans { get; set; }

        [AttributeDontSave]
        public decimal AggrCostTrans { get; set; }

        [AttributeDontSave]
        public decimal AggrCostLocal { get; set; }

        [AttributeDontSave]
        public decimal AggrExpensesLocal { get; set; }

        [AttributeDontSave]
        public decimal AggrExpensesTrans { get; set; }

        /// <summary>
        /// SoldNumber and AvailableNumber are explicitly marked Browsable(true) for property grids
        /// and similar designers; the other computed figures carry no Browsable attribute.
        /// </summary>
        [AttributeDontSave]
        [Browsable(true)] public decimal SoldNumber { get; set; }

        [AttributeDontSave]
        public decimal RateFactor { get; set; }

        [AttributeDontSave]
        [Browsable(true)] public decimal AvailableNumber { get; set; }

        [AttributeDontSave]
        public decimal SoldCostPriceTrans { get; set; }

        [AttributeDontSave]
        public decimal SoldCostPriceLocal { get; set; }

        [AttributeDontSave]
        public decimal AvailableCostPriceTrans { get; set; }

        [AttributeDontSave]
        public decimal AvailableCostPriceLocal { get; set; }

        [AttributeDontSave]
        public decimal SoldCostExpensesTrans { get; set; }

        [AttributeDontSave]
        public decimal SoldCostExpensesLocal { get; set; }

        [AttributeDontSave]
        public decimal SoldResultTrans { get; set; }

        [AttributeDontSave]
        public decimal SoldResultLocal { get; set; }

        [AttributeDontSave]
        public decimal SoldAgio { get; set; }

        [AttributeDontSave]
        public decimal AvailableCostExpensesTrans { get; set; }

        [AttributeDontSave]
        public decimal AvailableCostExpensesLocal { get; set; }

        /// <summary>
        /// SaleTransLink has no initialiser, so it is null on a new instance; code that adds links
        /// or loops over them has to create or null-check the list first.
        /// </summary>
        [AttributeDontSave]
        public List<ShareholderTransLink> SaleTransLink { get; set; }

        [AttributeDontSave]
        public decimal Rest { get; set; }

        [AttributeDontSave]
        public string CurrencyTrade { get; set; }


        #endregion

    }
    /// <summary>
    /// Each link pairs the sale TransnumberSale with the buy TransnumberBuy and carries a
    /// UnitNumber and a TaxRegulation3 amount. All members are non-nullable, so an unset date reads
    /// as DateTime.MinValue and an unset amount as 0.
    /// </summary>
    public class ShareholderTransLink
    {
        public long TransnumberSale { get; set; }
        public long TransnumberBuy { get; set; }
        public DateTime DealDate { get; set; }
        public decimal UnitNumber { get; set; }
        public decimal TaxRegulation3 { get; set; }
        public DateTime ChangeDate { get; set; }
        public DateTime RecordDate { get; set; }
    }

    /// <summary>
    /// The eight codes combine FIFO or AVG, INV or GRP, and INT or EXT; for example
    /// FIFOInvestorExternal gives FIFO-INV-EXT. They are get-only properties, so unlike the fields
    /// of TransTypes they cannot be reassigned. Their values match TransLinkTypes exactly, so a
    /// code taken from one class compares equal to the same code from the other.
    /// </summary>
    public static class ShareholderTransLinkTypes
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

}
