/*
 * Maps a row of the Accounts table through Dapper.Contrib. Each row ties a ledger account number
 * and transaction type to a module, investor, portfolio, broker, currency, stock type, investment
 * account, country and table type.
 */
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    [Table("Accounts")]
    public class LedgerAccountClass
    {
        /// <summary>
        /// Dapper.Contrib treats a [Key] value as generated by the database, so Insert leaves it
        /// out and Update and Delete find the row by it.
        /// </summary>
        [Key]
        public int AutoID { get; set; }

        public int LedgerAccount { get; set; }

        public int TransType { get; set; }

        public string? Module { get; set; }

        public string? AccountName { get; set; }

        public string? Investor { get; set; }

        public string? Portfolio { get; set; }

        public string? Broker { get; set; }

        public string? CurrencyCode { get; set; }

        public string? StockType { get; set; }

        public string? InvestmentAccount { get; set; }

        public string? Country { get; set; }

        public string? TableType { get; set; }

        private bool DefaultAccount { get; set; }

    }
}
