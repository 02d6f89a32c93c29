using System.Xml.Serialization;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Root of a report list file: each Report element becomes one BaseReport.
    /// </summary>
    [XmlRoot("Reports")]
    public class ReportBaseCollection
    {
        [XmlElement("Report")]
        public BaseReport[] ReportBaseList { get; set; }
    }

    /// <summary>
    /// Root of a column layout file: each Column element maps onto one ReportColumn.
    /// </summary>
    [XmlRoot("ReportColumns")]
    public class ReportColumnCollection
    {
        [XmlElement("Column")]
        public ReportColumn[] ReportColumns { get; set; }
    }

    /// <summary>
    /// Named as ReportSetup's columns, which fill them; they start empty rather than null.
    /// </summary>
    public class ReportListInfo
    {
        public string Module { get; set; } = "";
        public string ReportName { get; set; } = "";
        public string ReportSet { get; set; } = "";
        public string Language { get; set; } = "";
    }

}
