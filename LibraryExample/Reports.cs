// The library example's report jobs (R1-R4 of ../shared/JOBS.md): the caller's part only, each call's answer printed.
// The base reports and columns are 001's Reports/ReportDefinition.xml and ReportColumnsTotal.xml, which the run puts
// into the installation folder; the reports run on the Total database.
using BusinessBaseCore.Models;
using DatabaseDefinitionCore;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Every repository the report jobs use after the catalogue comes from here. It is bound to
        /// the Total database and has the Total columns read in before any report is created or
        /// fetched.
        /// </summary>
        private static ReportRepository OpenReports()
        {
            var reports = new ReportRepository(DatabaseHandler.Databases.TotalBase);
            reports.ReadColumnsFromFile(Modules.Total);
            return reports;
        }

        private static void ReportCatalogue()
        {
            // The repository is built directly rather than through OpenReports, so that each file
            // read's own answer can be printed.
            var reports = new ReportRepository(DatabaseHandler.Databases.TotalBase);
            Show("ReadReportsFromFile", reports.ReadReportsFromFile());
            Show("base reports", reports.BaseReportList.Select(r => $"{r.Module} {r.EnglishName} ({r.NorwegianName}), category {r.ReportCategory}: {r.DefaultColumns}"));
            Show("ReadColumnsFromFile Total", reports.ReadColumnsFromFile(Modules.Total));
            Show("report columns", reports.BaseReportColumnList.Select(c => $"{c.ColNameInter} '{c.ColCaptionInter}' {c.ColType}: {c.ColField}"));
            // The Fund read is printed together with CurrentReport.LastError, so any message it
            // leaves shows next to its answer.
            Show("ReadColumnsFromFile Fund", reports.ReadColumnsFromFile(Modules.Fund) + " " + reports.CurrentReport.LastError);
            // The Total columns are read again after the Fund attempt, so the report calls below
            // start from the same column read that OpenReports gives.
            reports.ReadColumnsFromFile(Modules.Total);
            // The list is printed once before any CreateNewReport and again at the end, so the two
            // printouts show what creating Positions and Trades adds.
            Show("GetReportList Total before any set-up", reports.GetReportList(Modules.Total, "", "", ""));
            Show("CreateNewReport Positions", reports.CreateNewReport(Modules.Total, "Positions"));
            Show("CreateNewReport Trades", reports.CreateNewReport(Modules.Total, "Trades"));
            // An unknown report name is tried on purpose, and its answer is printed with LastError
            // beside it.
            Show("CreateNewReport of an unknown report", reports.CreateNewReport(Modules.Total, "Unknown") + " " + reports.CurrentReport.LastError);
            Show("GetReportList Total", reports.GetReportList(Modules.Total, "", "", ""));
            // The list is narrowed to Positions and asked for in Norsk, where the earlier calls
            // passed empty strings for the last three arguments.
            Show("GetReportList Total Positions Norsk", reports.GetReportList(Modules.Total, "Positions", "", Languages.Norsk));
        }

        private static void ReportSetUp(string investor)
        {
            var reports = OpenReports();
            // GetReport below asks for "Default Positions", so the Positions report is created
            // first.
            reports.CreateNewReport(Modules.Total, "Positions");
            Show("GetReport Positions", reports.GetReport(Modules.Total, "Positions", "Default Positions", Languages.English) + " " + reports.CurrentReport.LastError);
            var report = reports.CurrentReport;
            Show("columns", report.ReportColumnCollection.ReportColumns.Select(c => $"{c.ColNameInter} '{c.ColCaptionParsed}': {c.ColField}"));
            Show("sorting and grouping", $"{report.SortField1}, {report.SortField2}; group {report.GroupField}; header {report.InsertHeader1}, sum {report.InsertSum1}");
            // The column collection is edited in place: the Name column is dropped and Holding
            // gets the caption Units. Only afterwards does SetColumnValues produce the ColName and
            // ColCaption values printed next.
            report.ReportColumnCollection.ReportColumns.RemoveAll(c => c.ColNameInter == "Name");
            report.ReportColumnCollection.ReportColumns.First(c => c.ColNameInter == "Holding").ColCaptionInter = "Units";
            reports.SetColumnValues(report);
            Show("SetColumnValues ColName", report.ColName);
            Show("SetColumnValues ColCaption", report.ColCaption);
            reports.ReadColumnValues(report);
            // Both property strings are semicolon-separated Key=Value pairs with comma decimal
            // marks, and the title's caption carries the investor code.
            report.ReportTitleProperties = "Caption='Positions of " + investor + "';Left=31,978;Top=1,133;";
            report.ReportTableProperties = "Left=1,683;Top=40;Height=50;Width=97,257;";
            reports.UpdateHeaderFields();
            // Only header fields whose value is not the empty string are printed; a null value
            // still passes this test.
            Show("UpdateHeaderFields", report.HeaderFields.Where(h => h.Value is not "").Select(h => h.Name + "=" + Text(h.Value)));
            reports.UpdateAddressFields();
            Show("UpdateAddressFields", report.AddressQuery);
            // The investor is set before UpdateSimpleCriteria runs, and the resulting
            // SimpleCriteria is printed.
            report.InvestorCode = investor;
            reports.UpdateSimpleCriteria();
            Show("UpdateSimpleCriteria", reports.SimpleCriteria);
            // ReportSet is the name the set-up is saved under and later fetched by. Descending2
            // and SortColumn are set just before saving so the read-back below can show them.
            report.ReportSet = "Positions of " + investor;
            report.Descending2 = true;
            report.SortColumn = "Value";
            Show("SaveCurrentReport", reports.SaveCurrentReport());
            Show("SetFavoritesFlag", reports.SetFavoritesFlag(true));
            Show("GetReportList Total Positions", reports.GetReportList(Modules.Total, "Positions", "", Languages.English));

            // A second repository fetches the saved set by name, so the printout comes from what
            // was stored rather than from the first repository's objects.
            var again = OpenReports();
            Show("GetReport " + report.ReportSet, again.GetReport(Modules.Total, "Positions", report.ReportSet, Languages.English) + " " + again.CurrentReport.LastError);
            var saved = again.CurrentReport;
            // Decending[2] is read back to show the Descending2 flag set before saving, and the
            // title is taken from the ReportTitle header field.
            Show("saved set-up", $"{saved.Columns} columns {saved.ColName} captions {saved.ColCaption} investor {saved.InvestorCode}, favourite {saved.AddToFavorites}, " +
                                 $"descending {saved.Decending[2]}, sort column {saved.SortColumn}, title {saved.HeaderFields.First(h => h.Name == "ReportTitle").Value}, table {saved.ReportTableProperties}");
        }

        /// <summary>
        /// Runs one Total report, named by the caller, through its default set-up for an investor
        /// and a period. It prints the data-table answer and the query, then returns the repository
        /// so callers can read its tables.
        /// </summary>
        private static ReportRepository RunReport(string name, string investor, DateTime from, DateTime to)
        {
            var reports = OpenReports();
            reports.CreateNewReport(Modules.Total, name);
            reports.GetReport(Modules.Total, name, "Default " + name, Languages.English);
            // Dates go in as text through Text, and the investor is set first; UpdateHeaderFields
            // and UpdateSimpleCriteria then run before UpdateReportDataTable.
            reports.CurrentReport.StartDate = Text(from);
            reports.CurrentReport.EndDate = Text(to);
            reports.CurrentReport.InvestorCode = investor;
            reports.UpdateHeaderFields();
            reports.UpdateSimpleCriteria();
            Show($"UpdateReportDataTable {name} {investor} {Text(from)} {Text(to)}", reports.UpdateReportDataTable());
            Show("ReportQuery", reports.CurrentReport.ReportQuery);
            return reports;
        }

        private static void ReportRun(string investor, DateTime from, DateTime to)
        {
            foreach (string name in new[] { "Positions", "Trades" })
            {
                var reports = RunReport(name, investor, from, to);
                Show("ReportDataTable " + name, reports.ReportDataTable);
                // The header table is updated only after the data table has been printed, once for
                // each report.
                reports.UpdateReportHeaderTable();
                Show("ReportHeaderTable " + name, reports.ReportHeaderTable);
            }
        }

        private static void ReportRender(string investor, DateTime to)
        {
            // A fixed early start date is passed, so the end date given is the only period limit
            // that varies.
            var reports = RunReport("Positions", investor, new DateTime(1990, 1, 1), to);
            reports.UpdateReportHeaderTable();
            // GetRDLReport is handed the data table filled by RunReport and the repository itself,
            // after the header table has been updated.
            var rendered = reports.GetRDLReport(reports.ReportDataTable, reports);
            // The printout gives the rendered title, its row count and the names of its data
            // columns.
            Show("GetRDLReport", $"{rendered.Title}: {rendered.Data.Rows.Count} rows of {string.Join(", ", rendered.Data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName))}");
            Show("GetRDLReport header", rendered.Header);
        }
    }
}
