/*
 * Holds the last voucher text recorded for an investor, portfolio and module.
 */
namespace BusinessBaseCore.Models
{
    public class VoucherNumber
    {
        public string VoucherLast { get; set; }
        public string Investor { get; set; }
        public string Portfolio { get; set; }
        public string Module { get; set; }
    }
}
