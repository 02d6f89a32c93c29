/*
 * Holds one foreign exchange deal: parties, deal type, buy/sell side and approval; home and quote
 * currencies with buy and sell amounts; spot, forward, swap and strike rates; deal, settlement,
 * spot, forward and swap dates; ledger vouchers, accounts, termination and closing rates. Every
 * value-type field except AutoID is nullable, so missing values stay null.
 */
using System;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class FXTransactions
    {
        public int AutoID { get; set; }
        public int? Transnumber { get; set; }
        public string Adviser { get; set; }
        public string Reference { get; set; }
        public string Owner { get; set; }
        public string Counterpart { get; set; }
        public string DealType { get; set; }
        public string BuySell { get; set; }
        /// <summary>
        /// Approved and Terminated are nullable shorts rather than bools, so they can hold null or
        /// any small integer, not just two states.
        /// </summary>
        public short? Approved { get; set; }
        public DateTime? ChangeDate { get; set; }
        public DateTime? RecordDate { get; set; }
        public string Activity { get; set; }
        public string Strategy { get; set; }
        /// <summary>
        /// Rates and amounts are nullable single-precision floats with about seven significant
        /// digits, unlike the decimal money fields in the other models. Moving values between the
        /// two kinds needs explicit casts.
        /// </summary>
        public float? SpotRate { get; set; }
        public float? ForwardPoints { get; set; }
        public float? ForwardRate { get; set; }
        public string HomeCurrency { get; set; }
        public string QuoteCurrency { get; set; }
        public float? BuyAmt { get; set; }
        public float? SellAmt { get; set; }
        public float? BaseCurrRateBuy { get; set; }
        public float? BaseCurrRateSell { get; set; }
        public DateTime? DealDate { get; set; }
        public DateTime? SettlementDate { get; set; }
        public DateTime? SpotDate { get; set; }
        public DateTime? ForwardDate { get; set; }
        public DateTime? SwapDate { get; set; }
        public string GeneralLedgerVoucher { get; set; }
        public string GeneralLedgerVoucher2 { get; set; }
        public float? SwapAmtBuy { get; set; }
        public float? SwapAmtSell { get; set; }
        public string InvestmentAccountBuy { get; set; }
        public string InvestmentAccountSell { get; set; }
        public string Portfolio { get; set; }
        public string Description { get; set; }
        public short? Terminated { get; set; }
        public DateTime? TerminationDate { get; set; }
        public float? StrikeRate { get; set; }
        public float? SwapPoints { get; set; }
        public float? SwapRate { get; set; }
        public float? BaseCurrRateSellSwap { get; set; }
        public float? BaseCurrRateBuySwap { get; set; }
        /// <summary>
        /// Each closing rate has a matching Swap field.
        /// </summary>
        public float? CloseRate { get; set; }
        public float? CloseRateSwap { get; set; }
        public float? CloseBaseCurrencyRate { get; set; }
        public float? CloseBaseCurrencyRateSwap { get; set; }
        public float? CloseQuoteCurrencyRate { get; set; }
        public float? CloseQuoteCurrencyRateSwap { get; set; }

    }

}
