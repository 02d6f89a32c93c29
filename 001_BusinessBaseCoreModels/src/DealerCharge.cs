/*
 * Holds, for one short code, charge and book figures for new, out and year as three matching pairs
 * of decimals.
 */
namespace BusinessBaseCore.Models
{
    public class DealerCharge
    {
        public string ShortCode { get; set; }
        public decimal IncNewCharge { get; set; }
        public decimal IncOutCharge { get; set; }
        public decimal IncYearCharge { get; set; }

        public decimal IncNewBook { get; set; }
        public decimal IncOutBook { get; set; }
        public decimal IncYearBook { get; set; }
    }
}
