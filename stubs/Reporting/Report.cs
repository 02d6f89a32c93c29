// Stand-in for the report object model of an outside reporting library (Reporting.ObjectModelCore), which can't be
// had here: no renderer, only the report that ReportRepository.GetRDLReport hands it, its title, data and header rows.
using System.Data;

namespace Reporting.ObjectModelCore
{
    public class Report
    {
        public Report(string title, DataTable data, DataTable header)
        {
            Title = title;
            Data = data;
            Header = header;
        }

        public string Title { get; }

        public DataTable Data { get; }

        public DataTable Header { get; }
    }
}
