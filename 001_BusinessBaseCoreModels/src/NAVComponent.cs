/*
 * Holds one labelled amount of a fund's NAV, with its part id, section and tooltip text.
 */
namespace BusinessBaseCore.Models
{
    public class NAVComponent
    {
        public string? FundCode { get; set; }

        public string? Description { get; set; }

        public int NAVPartID { get; set; }

        public string? Section { get; set; }

        public decimal Amount { get; set; }

        public string? ToolTipText { get; set; }

    }
}
