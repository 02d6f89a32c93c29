/*
 * Maps one ledger posting to the GeneralLedger table through Dapper.Contrib. It carries the
 * posting's investor, portfolio, voucher, account, an amount plus a currency amount with its code,
 * and flags.
 */
using System;
using Dapper.Contrib.Extensions;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    [Table("GeneralLedger")]
    public class GeneralLedger
    {

        /// <summary>
        /// Key marks AutoID as database-generated for Dapper.Contrib, so Insert leaves it out and
        /// returns the new identity.
        /// </summary>
        [Key]
        public long AutoID { get; set; }
        public string TableType { get; set; }
        public string Investor { get; set; }
        public string Text { get; set; }
        public string Portfolio { get; set; }
        public string Broker { get; set; }
        /// <summary>
        /// Transnumber is nullable, while Voucher and TransType must always carry a value.
        /// </summary>
        public long? Transnumber { get; set; }
        /// <summary>
        /// Date and LedgerDate are separate non-nullable dates, and an unset one holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Date { get; set; }
        public long Voucher { get; set; }
        public int TransType { get; set; }
        [AttributeDontSave]
        public string TransTypeName { get; set; }
        public string LedgerAccount { get; set; }
        public string AccountName { get; set; }
        public string Status { get; set; }
        public decimal Amount { get; set; }
        public bool IsSettlement { get; set; }
        public string Symbol { get; set; }
        public decimal CurrencyAmount { get; set; }
        public string CurrencyCode { get; set; }
        public string InvestmentAccount { get; set; }
        public string Reference { get; set; }
        public string Adviser { get; set; }
        public string StockType { get; set; }
        public string Country { get; set; }
        public DateTime LedgerDate { get; set; }
        public bool Public { get; set; }
        public bool ManualVoucher { get; set; }

    }
}
