/*
 * Holds the date range, multi-report selection, currency and flags for a report run, and the
 * constructor fills in their defaults. ParsePathWithReportConstants turns a path template into a
 * concrete path. It replaces angle-bracket tokens with parts of ReportEndDate and with the
 * selected investor group, investor and portfolio. When the template asks for the investor name,
 * it also looks up the investor's details in the Address table. The method reads these properties
 * when it is called, so callers set them before parsing.
 */
using DBConnectionCore;
using System;
using System.IO;
using System.Data;

namespace DatabaseDefinitionCore
{
    public class ReportSettings : IReportSettings
    {
        public DateTime ReportStartDate { get; set; }
        public DateTime ReportEndDate { get; set; }
        public bool MultiReport { get; set; }
        public string GroupField { get; set; }
        public string MultiReportInvestorGroup { get; set; }
        public string MultiReportInvestor { get; set; }
        public string MultiReportPortfolio { get; set; }
        public string BaseCurrency { get; set; }
        public string SimpleCriteria { get; set; }
        public string DetaljertSumFelt { get; set; }
        public bool InsertGrandTotal { get; set; }
        public string CurrentUser { get; set; }
        



        /// <summary>
        /// ReportEndDate defaults to today at midnight, so time tokens render as zeros. GroupField,
        /// MultiReportInvestorGroup and CurrentUser are not set here and stay null.
        /// </summary>
        public ReportSettings()
        {
            this.ReportStartDate = new DateTime(1990, 1, 1);
            this.ReportEndDate = DateTime.Today;
            this.MultiReport = false;
            this.MultiReportInvestor = "";
            this.MultiReportPortfolio = "";
            this.BaseCurrency = "NOK";
            this.SimpleCriteria = "";
            this.DetaljertSumFelt = "";
            this.InsertGrandTotal = false;
        }

        


        /// <summary>
        /// Replaces tokens one at a time on the running string. Tokens are case-sensitive, and the
        /// lower-case and upper-case sets give the same output. Unknown tokens are left as they
        /// are.
        /// </summary>
        public string ParsePathWithReportConstants(string pathToParse, bool createPath)
        {
            string toReturn = pathToParse;
            // Each token includes its closing bracket, so "<dd>" never matches inside "<dd+1>",
            // and the order of these replacements does not matter.
            toReturn = toReturn.Replace("<dd>", ReportEndDate.ToString("dd"));
            // Format "%d" is the day number without a leading zero, not the culture's short date
            // pattern.
            toReturn = toReturn.Replace("<d>", ReportEndDate.ToString("%d"));
            // AddDays rolls across month ends. On the 1st of a month, "<dd-1>" yields the previous
            // month's last day, such as "31", not "00".
            toReturn = toReturn.Replace("<dd+1>", ReportEndDate.AddDays(1).ToString("dd"));
            toReturn = toReturn.Replace("<dd-1>", ReportEndDate.AddDays(-1).ToString("dd"));
            toReturn = toReturn.Replace("<dd-2>", ReportEndDate.AddDays(-2).ToString("dd"));
            toReturn = toReturn.Replace("<dd-3>", ReportEndDate.AddDays(-3).ToString("dd"));
            toReturn = toReturn.Replace("<dd-4>", ReportEndDate.AddDays(-4).ToString("dd"));

            toReturn = toReturn.Replace("<mm>", ReportEndDate.ToString("MM"));
            toReturn = toReturn.Replace("<m>", ReportEndDate.ToString("%M"));
            // Month names come from the current culture, so the same date can give different paths
            // on differently configured machines.
            toReturn = toReturn.Replace("<mmm>", ReportEndDate.ToString("MMM"));
            toReturn = toReturn.Replace("<mmmm>", ReportEndDate.ToString("MMMM"));

            toReturn = toReturn.Replace("<yy>", ReportEndDate.ToString("yy"));
            toReturn = toReturn.Replace("<yyyy>", ReportEndDate.ToString("yyyy"));

            // Both "<hh>" and "<h>" give the two-digit 24-hour form. There is no unpadded hour
            // token.
            toReturn = toReturn.Replace("<hh>", ReportEndDate.ToString("HH"));
            toReturn = toReturn.Replace("<h>", ReportEndDate.ToString("HH"));
            toReturn = toReturn.Replace("<nn>", ReportEndDate.ToString("mm"));
            toReturn = toReturn.Replace("<n>", ReportEndDate.ToString("%m"));
            toReturn = toReturn.Replace("<ss>", ReportEndDate.ToString("ss"));
            // Format "%s" is the seconds number, not the sortable date-time pattern.
            toReturn = toReturn.Replace("<s>", ReportEndDate.ToString("%s"));
            toReturn = toReturn.Replace("<ff>", ReportEndDate.ToString("ff"));
            toReturn = toReturn.Replace("<f>", ReportEndDate.ToString("%f"));

            toReturn = toReturn.Replace("<DD>", ReportEndDate.ToString("dd"));
            toReturn = toReturn.Replace("<D>", ReportEndDate.ToString("%d"));
            toReturn = toReturn.Replace("<DD+1>", ReportEndDate.AddDays(1).ToString("dd"));
            toReturn = toReturn.Replace("<DD-1>", ReportEndDate.AddDays(-1).ToString("dd"));
            toReturn = toReturn.Replace("<DD-2>", ReportEndDate.AddDays(-2).ToString("dd"));
            toReturn = toReturn.Replace("<DD-3>", ReportEndDate.AddDays(-3).ToString("dd"));
            toReturn = toReturn.Replace("<DD-4>", ReportEndDate.AddDays(-4).ToString("dd"));

            toReturn = toReturn.Replace("<MM>", ReportEndDate.ToString("MM"));
            toReturn = toReturn.Replace("<M>", ReportEndDate.ToString("%M"));
            toReturn = toReturn.Replace("<MMM>", ReportEndDate.ToString("MMM"));
            toReturn = toReturn.Replace("<MMMM>", ReportEndDate.ToString("MMMM"));

            toReturn = toReturn.Replace("<YY>", ReportEndDate.ToString("yy"));
            toReturn = toReturn.Replace("<YYYY>", ReportEndDate.ToString("yyyy"));

            toReturn = toReturn.Replace("<HH>", ReportEndDate.ToString("HH"));
            toReturn = toReturn.Replace("<H>", ReportEndDate.ToString("HH"));
            toReturn = toReturn.Replace("<NN>", ReportEndDate.ToString("mm"));
            toReturn = toReturn.Replace("<N>", ReportEndDate.ToString("%m"));
            toReturn = toReturn.Replace("<SS>", ReportEndDate.ToString("ss"));
            toReturn = toReturn.Replace("<S>", ReportEndDate.ToString("%s"));
            toReturn = toReturn.Replace("<FF>", ReportEndDate.ToString("ff"));
            toReturn = toReturn.Replace("<F>", ReportEndDate.ToString("%f"));

            // The null check is needed because this property has no default. The token is filled
            // here first, and the database lookup below can still fill it when no group is set.
            if ((MultiReportInvestorGroup ?? "") != "")
            {
                toReturn = toReturn.Replace("<INVESTORGROUP>",this.MultiReportInvestorGroup);
            }

            // Investor tokens are replaced only when the investor is not the empty string, which
            // is the constructor default.
            if (this.MultiReportInvestor != "")
            {
                toReturn = toReturn.Replace("<INV>", this.MultiReportInvestor);
                toReturn = toReturn.Replace("<INVESTOR>", this.MultiReportInvestor);
                // The database is queried only when "<INVESTORNAME>" is present, so "<ID>",
                // "<EMAIL>" and a still-unfilled "<INVESTORGROUP>" are resolved only in that case.
                if (toReturn.IndexOf("<INVESTORNAME>") >= 0)
                {
                    // Single quotes are doubled so the short code stays inside the SQL string
                    // literal.
                    DataTable dt = DatabaseHandler.Databases.ServiceBase.OpenDataTable("SELECT Name,ID,EMail,InvestorGroup FROM Address WHERE ShortCode='" + (this.MultiReportInvestor ?? "").Replace("'", "''") + "'");
                    // With no matching row, the name, ID, email and group tokens remain in the
                    // path. With several matches, only the first row is used.
                    if (dt.Rows.Count > 0)
                    {
                        toReturn = toReturn.Replace("<INVESTORNAME>", dt.Rows[0]["Name"].ToString());
                        toReturn = toReturn.Replace("<ID>", dt.Rows[0]["ID"].ToString());
                        toReturn = toReturn.Replace("<EMAIL>", dt.Rows[0]["EMail"].ToString());
                        toReturn = toReturn.Replace("<INVESTORGROUP>", dt.Rows[0]["InvestorGroup"].ToString());
                    }
                }
            }
            // Replaced regardless of value, so the default empty portfolio removes the token from
            // the path.
            toReturn = toReturn.Replace("<PORTFOLIO>", this.MultiReportPortfolio);

            // Creates every missing folder in the directory part of the parsed path. Folders that
            // already exist are left unchanged.
            if (createPath)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(toReturn));
            }
            return toReturn;
        }
    }
}
