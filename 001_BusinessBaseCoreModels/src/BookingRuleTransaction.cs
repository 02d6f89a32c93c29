/*
 * One booking rule keyed by module, type, transaction type and investor. It holds one flag per
 * kind of booking entry, such as cost value, realized profit or loss, bank, fee and tax.
 */
namespace BusinessBaseCore.Models;

public class BookingRuleTransaction
    {
        public string Module { get; set; }
        public string Type { get; set; }
        public string TransType { get; set; }
        public string Investor { get; set; }
        /// <summary>
        /// Every flag is a plain bool defaulting to false, so a newly created rule has all of them
        /// off.
        /// </summary>
        public bool BookCostValue { get; set; }
        public bool BookRealizedProfit { get; set; }
        public bool BookRealizedLoss { get; set; }
        public bool BookExpenses { get; set; }
        public bool BookRealizedAgio { get; set; }
        public bool BookRealizedDisagio { get; set; }
        public bool BookDividendAndCoupon { get; set; }
        public bool BookInterestPaid { get; set; }
        public bool BookBalance { get; set; }
        public bool BookBankDirect { get; set; }
        public bool BookBankAfterPayment { get; set; }
        public bool BookLiabilities { get; set; }
        public bool BookReceivable { get; set; }
        public bool BookWithholdingTax { get; set; }
        public bool BookFee { get; set; }
        public bool BookAgioSettlement { get; set; }
        public bool BookDisagioSettlement { get; set; }
    }
