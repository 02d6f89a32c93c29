/*
 * Records one fund cash transaction and extends BaseRecord. It holds the number, fund, amount,
 * counterpart, dates, payment type, description, category, currency and pay currency rates, ledger
 * vouchers, status, adviser, account and user-defined type. No value-type member is nullable, so
 * unset dates are DateTime.MinValue and Paid, Include and Approved start false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
using CommonUtilsCore;

namespace BusinessBaseCore.Models
{
    public class FundTransaction : BaseRecord
    {
        public long Transnumber { get; set; }
        public string FundCode { get; set; }
        public bool Paid { get; set; }
        public decimal Amount { get; set; }
        public string Counterpart { get; set; }
        public DateTime DealDate { get; set; }
        public DateTime SettlementDate { get; set; }
        public string PaymentType { get; set; }
        public string Decription { get; set; }
        public string Category { get; set; }
        public string CurrencyCode { get; set; }
        public decimal CurrencyRate { get; set; }
        public string Status { get; set; }
        public string GeneralLedgerVoucher { get; set; }
        public string GeneralLedgerVoucher2 { get; set; }
        public bool Include { get; set; }
        public bool Approved { get; set; }
        public string Adviser { get; set; }
        public string InvestmentAccount { get; set; }
        public decimal PayCurrencyRate { get; set; }
        public string UserDefinedType { get; set; }
    }

}
