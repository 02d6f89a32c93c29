/*
 * Per module, portfolio, sector and investor, two flags for booking unrealized amounts and
 * unrealized agio.
 */
namespace BusinessBaseCore.Models;

public class BookingRulePosition
    {
        public string Module { get; set; }
        public string Portfolio { get; set; }
        public string Sector { get; set; }
        public string Investor { get; set; }
        public bool BookUnrealized { get; set; }
        public bool BookUnrealizedAgio { get; set; }

}
