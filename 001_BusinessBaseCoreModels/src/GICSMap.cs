/*
 * Carries one row of a four-level classification: sector, industry group, industry and
 * sub-industry, each as a string id with its name, plus a sub-industry description.
 */
namespace BusinessBaseCore.Models
{
    public class GICSMap
    {
        public string SectorId { get; set; }
        public string SectorName { get; set; }
        public string IndustryGroupId { get; set; }
        public string IndustryGroupName { get; set; }
        public string IndustryId { get; set; }
        public string IndustryName { get; set; }
        public string SubIndustryId { get; set; }
        public string SubIndustryName { get; set; }
        public string SubIndustryDescription { get; set; }
    }
}
