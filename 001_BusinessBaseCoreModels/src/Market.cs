/*
 * Holds one trading venue: MIC and operating MIC, location, description, status, comments and
 * website, with an AutoID key. Unlike MICsListbyCountry, where every field is a string, StatusDate
 * here is a nullable DateTime.
 */
namespace BusinessBaseCore.Models
{
    public class Market
    {
        public int AutoID { get; set; }

        public string? MIC { get; set; }

        public string? OperatingMIC { get; set; }

        public string? OS { get; set; }

        public string? Country { get; set; }

        public string? City { get; set; }

        public string? CountryCode { get; set; }

        public string? Description { get; set; }

        public string? Status { get; set; }

        public DateTime? StatusDate { get; set; }

        public string? Comments { get; set; }

        public string? Website { get; set; }
    }
}
