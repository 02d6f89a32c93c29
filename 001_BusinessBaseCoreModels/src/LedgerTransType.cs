/*
 * Holds one transaction type of a module: a short numeric code with a Norwegian and an English
 * display name.
 */
namespace BusinessBaseCore.Models
{
    public class LedgerTransType
    {
        public int AutoID { get; set; }

        public string? Module { get; set; }

        public short TransType { get; set; }

        public string? NorwegianName { get; set; }

        public string? EnglishName { get; set; }

    }
}
