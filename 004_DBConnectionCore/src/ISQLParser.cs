/*
 * Declares a SQL parser contract whose methods take a DataConnector and report settings, and
 * return either a DataTable or a string.
 */
using System.Data;

namespace DBConnectionCore {
    public interface ISQLParser {
        DataTable SQLConv(DataConnector DC, IReportSettings IGSC, string SQLExpr);
        string SQLReplace(string SQLExpr);
        string SplittOppSQL(string sNewSQL);
        void DeleteTempViews();
        DataConnector Connection { get; set; }
        string ParseSQL(DataConnector DC, IReportSettings IGSC, string SQLExpr);
    }
}
