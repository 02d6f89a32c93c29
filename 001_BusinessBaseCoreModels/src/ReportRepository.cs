/*
 * Loads report templates and column definitions from XML files, and reads and writes each saved
 * report's settings in the ReportSetup and ReportLayout tables. It builds the SQL that fills the
 * report's data and header tables. All state lives in CurrentReport, so calls must come in order:
 * ReadColumnsFromFile before CreateNewReport, then GetReport or CreateNewReport, then
 * UpdateSimpleCriteria. UpdateReportDataTable runs last; it calls LagRapportSQL, which calls
 * GetSelectStr, which calls ReadColumnValues. Column lists are kept on CurrentReport as ';'- or
 * '~'-separated strings. ReadColumnValues splits them into ReportColumnCollection, and
 * SetColumnValues joins them back.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonUtilsCore;
using static CommonUtilsCore.GlobalLog;
using Dapper;
using DatabaseDefinitionCore;
using DBConnectionCore;
using System.Data.Common;
using System.Reflection;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Extends ReportSettings. From it come the instance members ReportStartDate and ReportEndDate,
    /// which UpdateReportDataTable sets on this object before building the query. Nearly every
    /// public method reads or replaces CurrentReport, so one repository works on one report at a
    /// time.
    /// </summary>
    public class ReportRepository:ReportSettings
    {
        /// <summary>
        /// Connection used to run the report data query and the header query. UpdateReportDataTable
        /// opens it when it is closed. Setup and layout rows are read and written through
        /// DatabaseHandler.Databases.ServiceBase instead of this connection.
        /// </summary>
        public DataConnector ReportConnection { get; set; }
        /// <summary>
        /// Report templates deserialized from ReportDefinition XML. ReadReportsFromFile replaces
        /// the whole list on each call. GetReport and CreateNewReport return early when the list is
        /// empty, and they look templates up by Module plus EnglishName.
        /// </summary>
        public IList<BaseReport> BaseReportList = new List<BaseReport>();
        /// <summary>
        /// Column definitions from ReportColumns XML, looked up by ColNameInter in
        /// UpdateColumnCollection. The constructor does not load them: ReadColumnsFromFile must run
        /// before CreateNewReport, or every default column is reported as undefined and skipped.
        /// </summary>
        public List<ReportColumn> BaseReportColumnList = new List<ReportColumn>();
        /// <summary>
        /// Holds the report's result rows. UpdateReportDataTable replaces this instance with the
        /// trimmed query result, and only when the query reports no error.
        /// </summary>
        public DataTable ReportDataTable = new DataTable("ReportDataTable");
        /// <summary>
        /// UpdateHeaderFields rebuilds its columns to match HeaderFields. UpdateReportHeaderTable
        /// replaces the instance with the filled header query result. The data set only picks up a
        /// replacement on the next UpdateReportDataTable call.
        /// </summary>
        public DataTable ReportHeaderTable = new DataTable("ReportHeaderTable");
        /// <summary>
        /// Carries the data table and the header table together. The constructor adds both.
        /// UpdateReportDataTable clears the set and re-adds the current instances, because
        /// replacing the fields alone does not change what the set holds.
        /// </summary>
        public DataSet ReportDataSet = new DataSet("ReportDataSet");
        /// <summary>
        /// Resolves caption expressions through SettInnSQL. Each call passes this repository as
        /// context, so the parsed text can depend on the current report state and dates.
        /// </summary>
        public IReportParser Parser;
       /// <summary>
       /// The report being edited or run. CreateNewReport replaces the instance. GetReport writes
       /// into the existing one, so any member GetReport sets only under a HasColumn check with no
       /// else branch keeps its earlier value when that column is missing.
       /// </summary>
       public ReportClass CurrentReport = new ReportClass();
        public GroupConnectionCollection GroupConnection= new  GroupConnectionCollection();
        /// <summary>
        /// Scratch values bound to this repository. UpdateReportDataTable stores the result table's
        /// column captions in its DetaljertKolonne array before trimming columns.
        /// </summary>
        private ReportValues TempValues;
        /// <summary>
        /// Same character as the separator used in the ColField, ColCaptionProperties and
        /// ColFormulaProperties strings that ReadColumnValues and SetColumnValues split and join.
        /// </summary>
        public const char SPLITTER1 = '~';
        /// <summary>
        /// Same character as the separator used in the column name, caption, description, group,
        /// type and size strings.
        /// </summary>
        public const char SPLITTER2 = ';';
        /// <summary>
        /// Stores the connection and creates the helper objects before loading templates.
        /// ReadReportsFromFile's result is not checked. A missing file leaves BaseReportList empty,
        /// which makes GetReport and CreateNewReport return early. The two tables are then added to
        /// the data set so it is populated before any report is run.
        /// </summary>
        public ReportRepository(DataConnector dataConn)
        {
            // Assigned first because the parser and later query methods use this connection.
            ReportConnection = dataConn;
            // Created with this instance so it can reach the repository's current report state.
            TempValues = new ReportValues(this);
            // The parser gets the same connection that the report queries use.
            Parser = new ReportParser(dataConn);
            // Only templates are loaded here; column definitions are left for ReadColumnsFromFile.
            ReadReportsFromFile();
            // Added in the constructor so ReportDataSet is complete even before
            // UpdateReportDataTable runs.
            ReportDataSet.Tables.Add(ReportDataTable);
            ReportDataSet.Tables.Add(ReportHeaderTable);
        }


        /*Read all report templates  */
        public bool ReadReportsFromFile(string module="")
        {
           // Cleared first, so a missing file leaves an empty list instead of templates from an
           // earlier call.
           BaseReportList = new List<BaseReport>();

            // Candidate paths are tried in order, and the first existing file wins. Candidates
            // under the current directory ignore the module argument. Those under
            // DatabaseHandler.InvestorJoinPath append it, so module "X" gives
            // "ReportDefinitionX.xml". Order: current directory; InvestorJoinPath; current
            // directory\InvestorJoin; InvestorJoinPath\InvestorJoin; current directory\App_Data;
            // InvestorJoinPath\App_Data.
            string FilePathAndName = Path.Combine(Environment.CurrentDirectory, "ReportDefinition.xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "ReportDefinition" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(Environment.CurrentDirectory, "InvestorJoin", "ReportDefinition.xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "InvestorJoin", "ReportDefinition" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "InvestorJoin", "ReportDefinition" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(Environment.CurrentDirectory, "App_Data", "ReportDefinition.xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "App_Data", "ReportDefinition" + module + ".xml");
            // No candidate exists: logs an error and returns false, leaving BaseReportList empty.
            if (!File.Exists(FilePathAndName))
            {
                StaticLog.Log("Can't find ReportDefinition.xml!", Logger.LogLevel.Error, "ReadReportsFromFile");
                return false;
            }
            // Always true at this point, because the missing-file case has already returned.
            if (File.Exists(FilePathAndName))
            {
                // Logs the chosen path at trace level, which shows which candidate in the search
                // order was picked.
                StaticLog.Log("ReportDefinition.xml found at " + FilePathAndName, Logger.LogLevel.Trace, "ReadReportsFromFile");
                // The file is read as UTF-8 and disposed when the block ends, even on the early
                // return from the catch.
                using (TextReader reader = new StreamReader(FilePathAndName, System.Text.Encoding.UTF8))
                {
                    // Deserializes into ReportBaseCollection, whose ReportBaseList becomes the
                    // template list.
                    var deserializer = new XmlSerializer(typeof(ReportBaseCollection)
                       );
                    try
                    {
                        // A malformed file throws here, and the catch below logs it and returns
                        // false.
                        ReportBaseCollection ReportCollection = (ReportBaseCollection)deserializer.Deserialize(reader);
                        // Copied into a new list so later edits to the templates do not go through
                        // the deserialized collection.
                        BaseReportList = ReportCollection.ReportBaseList.ToList();
                        // Post-processes each template. An exception here, for example from a
                        // template with no Criteria, leaves the earlier templates processed and
                        // the rest untouched, and the method returns false.
                        for (int i = 0; i < BaseReportList.Count; i++)
                        {
                            // Turns the encoded guillemet forms, written either as "&#…;" or
                            // "+#…;", back into literal « and » characters in the criteria text.
                            BaseReportList[i].Criteria = BaseReportList[i].Criteria.Replace("&#171;", "«");
                            BaseReportList[i].Criteria = BaseReportList[i].Criteria.Replace("&#187;", "»");
                            BaseReportList[i].Criteria = BaseReportList[i].Criteria.Replace("+#171;", "«");
                            BaseReportList[i].Criteria = BaseReportList[i].Criteria.Replace("+#187;", "»");
                            // Reset before the checks so templates with no address table keep an
                            // empty AddressTable. LagRapportSQL adds address header columns only
                            // when this is non-empty.
                            BaseReportList[i].AddressTable = "";

                            // Chooses the address table from the first prefix found in Fields, in
                            // this order, so a template listing several address tables gets the
                            // earliest one. For example, Fields "Transactions.*,AddressFund.*"
                            // gives "AddressFund". "Address." does not match "AddressFund."
                            // because the dot must follow directly.
                            if (BaseReportList[i].Fields.Contains("Address."))
                                BaseReportList[i].AddressTable = "Address";
                            else if (BaseReportList[i].Fields.Contains("AddressFund."))
                                BaseReportList[i].AddressTable = "AddressFund";
                            else if (BaseReportList[i].Fields.Contains("AddressCounterpart."))
                                BaseReportList[i].AddressTable = "AddressCounterpart";
                            else if (BaseReportList[i].Fields.Contains("AddressCreditor."))
                                BaseReportList[i].AddressTable = "AddressCreditor";
                            else if (BaseReportList[i].Fields.Contains("AddressDebtor."))
                                BaseReportList[i].AddressTable = "AddressDebtor";
                            else if (BaseReportList[i].Fields.Contains("AddressBroker."))
                                BaseReportList[i].AddressTable = "AddressBroker";
                            else if (BaseReportList[i].Fields.Contains("AddressIssuer."))
                                BaseReportList[i].AddressTable = "AddressIssuer";
                        }
                    }
                    catch (Exception err)
                    {
                        // Deserialization or processing errors are logged with the exception and
                        // reported as false.
                        StaticLog.Log(err, err.Message, Logger.LogLevel.Error, "ReadReportFromFile()");
                        return false;
                    };
                }
            }
            // Reached only after a successful load.
            return true;
        }

        /// <summary>
        /// Loads ReportColumn definitions used to build default column lists for new reports. The
        /// module argument is appended to every candidate file name here, for example
        /// "ReportColumnsX.xml" for module "X".
        /// </summary>
        public bool ReadColumnsFromFile(string module = "")
        {
            // Cleared first so a failed load leaves no stale definitions.
            BaseReportColumnList = new List<ReportColumn>();


            // Search order: InvestorJoinPath; InvestorJoinPath\App_Data;
            // InvestorJoinPath\InvestorJoin; current directory; current directory\App_Data. The
            // first existing file wins. This order starts from InvestorJoinPath, unlike
            // ReadReportsFromFile.
            string FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "ReportColumns" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "App_Data", "ReportColumns" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(DatabaseHandler.InvestorJoinPath, "InvestorJoin", "ReportColumns" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(Environment.CurrentDirectory, "ReportColumns" + module + ".xml");
            if (!File.Exists(FilePathAndName))
                FilePathAndName = Path.Combine(Environment.CurrentDirectory, "App_Data", "ReportColumns" + module + ".xml");
            // A missing file is reported both through CurrentReport.LastError and the log, and the
            // method returns false.
            if (!File.Exists(FilePathAndName))
            {
                // LastError is written on the current CurrentReport instance. A later
                // CreateNewReport replaces that instance, so the message does not survive it.
                CurrentReport.LastError = "Can't find ReportColumns" + module + ".xml!";
                StaticLog.Log(CurrentReport.LastError, Logger.LogLevel.Error, "ReadColumnsFromFile");
                return false;
            }
            // Always true here, since the missing case has returned.
            if (File.Exists(FilePathAndName))
            {
                // Read as UTF-8 and deserialized into ReportColumnCollection.
                using (TextReader reader = new StreamReader(FilePathAndName, System.Text.Encoding.UTF8))
                {
                    var deserializer = new XmlSerializer(typeof(ReportColumnCollection));
                    try
                    {
                        ReportColumnCollection RepColCollection = (ReportColumnCollection)deserializer.Deserialize(reader);
                        // Copied to a new list; the loop below edits these entries in place.
                        BaseReportColumnList = RepColCollection.ReportColumns.ToList();
                        for (int i = 0; i < BaseReportColumnList.Count; i++)
                        {
                            // Only ColField is normalized. It gets the same «/» restoration as
                            // template criteria, so column expressions hold the literal marks.
                            BaseReportColumnList[i].ColField = BaseReportColumnList[i].ColField.Replace("&#171;", "«");
                            BaseReportColumnList[i].ColField = BaseReportColumnList[i].ColField.Replace("&#187;", "»");
                            BaseReportColumnList[i].ColField = BaseReportColumnList[i].ColField.Replace("+#171;", "«");
                            BaseReportColumnList[i].ColField = BaseReportColumnList[i].ColField.Replace("+#187;", "»");
                        }
                    }
                    catch (Exception err)
                    {
                        // The error text includes the file path and the exception message, so the
                        // caller can show which file failed.
                        CurrentReport.LastError = "Error reading " + FilePathAndName + Environment.NewLine + err.Message;
                        StaticLog.Log(err, CurrentReport.LastError, Logger.LogLevel.Error, "ReadColumnsFromFile()");
                        return false;
                    };
                }
            }
            return true;
        }

        /// <summary>
        /// Three list languages. The methods in this class take the language as a plain string,
        /// such as Languages.English, instead.
        /// </summary>
        public enum ReportListLanguage
        {
            erlEnglish,
            erlNorwegian,
            erlSwedish
        }
        /// <summary>
        /// Lists saved report setups from ReportSetup. Each non-empty argument narrows the result.
        /// It returns null on a database error, so callers must test for null as well as for an
        /// empty list.
        /// </summary>
        public IList<ReportListInfo> GetReportList(string sDBName, string sReportName, string sReportSet, string sReportLanguage)
        {
            // Cleared so a caller can tell an earlier failure from this one.
            CurrentReport.LastError = "";
            try
            {
                // Each non-empty argument adds an AND clause whose value has its quotes doubled by
                // EscapeSql. For example, sDBName "Fund" and sReportName "Trades" with the other
                // two empty gives "... WHERE NOT ReportSet IS NULL AND [Module] = 'Fund' AND
                // ReportName='Trades'". With all four empty, every row with a ReportSet is
                // returned.
                string sSQL = $"SELECT * FROM ReportSetup WHERE NOT ReportSet IS NULL{(!string.IsNullOrEmpty(sDBName) ? " AND [Module] = '" + EscapeSql(sDBName) + "'" : "")}{(!string.IsNullOrEmpty(sReportName) ? " AND ReportName='" + EscapeSql(sReportName) + "'" : "")}{(!string.IsNullOrEmpty(sReportSet) ?  " AND ReportSet='" + EscapeSql(sReportSet) + "'" : "")}{(!string.IsNullOrEmpty(sReportLanguage) ? " AND Language = '" + EscapeSql(sReportLanguage) + "'" : "")}";
                // Maps each returned row onto a ReportListInfo object.
                return DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<ReportListInfo>(sSQL);
            }
            catch (Exception ex)
            {
                // The exception message goes to LastError. The null return is the caller's signal.
                CurrentReport.LastError = ex.Message;
                return null;
            }

        }

        /// <summary>
        /// Loads one saved report into CurrentReport. It looks up the template by module and
        /// English name, reads the matching setup and layout rows, and copies every setting onto
        /// CurrentReport. It then rebuilds columns, header fields and address fields. It returns
        /// true on success and false when there are no templates, no matching template, no layout
        /// row, or an exception.
        /// </summary>
        public bool GetReport(string sDBName, string sReportName, string sReportSet, string sReportLanguage)
        {
            // Reset so a successful load leaves no earlier error text.
            CurrentReport.LastError = "";
            // No templates are loaded, so there is nothing to match. It returns false without
            // setting LastError.
            if (BaseReportList.Count == 0) return false;
            try
            {
                // The match uses EnglishName, so sReportName must be the English report name even
                // when sReportLanguage is another language.
                CurrentReport.ReportBase = BaseReportList.Where(r => r.Module == sDBName && r.EnglishName == sReportName).FirstOrDefault();
                if (CurrentReport.ReportBase == null)
                {
                    CurrentReport.LastError = string.Format("There is no base report of Module {0} and report name {1}!",sDBName, sReportName);
                    return false;
                }
                // Both queries match on all four key columns with escaped values, so only one
                // stored report set in one language is read.
                string sSQL = "SELECT * FROM ReportSetup WHERE [Module]='" + EscapeSql(sDBName) + "' AND ReportName='" + EscapeSql(sReportName) + "' AND ReportSet='" + EscapeSql(sReportSet) + "' AND Language='" + EscapeSql(sReportLanguage) + "'";
                DataTable SetupTable = DatabaseHandler.Databases.ServiceBase.FillDataTable(sSQL);
                sSQL = "SELECT * FROM ReportLayout WHERE [Module]='" + EscapeSql(sDBName) + "' AND ReportName='" + EscapeSql(sReportName) + "' AND ReportSet='" + EscapeSql(sReportSet) + "' AND Language='" + EscapeSql(sReportLanguage) + "'";
                DataTable LayoutTable = DatabaseHandler.Databases.ServiceBase.FillDataTable(sSQL);
                // Only the layout row count is checked. The setup row is read at index 0 directly,
                // so a layout row with no matching setup row throws. The catch below turns that
                // into LastError and false.
                if (LayoutTable.Rows.Count > 0)
                {
                    // Only the first row of each result is used if several match.
                    DataRow dr = SetupTable.Rows[0];
                    DataRow drli = LayoutTable.Rows[0];
                    // The lookup keys are stored on the report so SaveCurrentReport and
                    // SetFavoritesFlag can find the same rows again.
                    CurrentReport.Module = sDBName;
                    CurrentReport.ReportName = sReportName;
                    CurrentReport.ReportSet = sReportSet;
                    CurrentReport.ReportLanguage = sReportLanguage;
                    /*------ReportSettings:-------------------------*/
                    CurrentReport.ShowOnlyNotApproved = SQLParser.B(dr["ShowOnlyNotApproved"]);
                    CurrentReport.AddToFavorites = SQLParser.B(dr["AddToFavorites"]);
                    CurrentReport.UseDataBound = SQLParser.B(dr["UseDataBound"]);
                    // An empty stored start date falls back to 1990-01-01, given as "01/01/1990"
                    // and passed through SQLParser.D.
                    if (SQLParser.D(dr["StartDate"]).Length != 0)
                        CurrentReport.StartDate = SQLParser.D(dr["StartDate"]);
                    else
                        CurrentReport.StartDate = SQLParser.D("01/01/1990");
                    // An empty end date is kept empty. UpdateReportDataTable later replaces an
                    // empty end date with today.
                    if (SQLParser.D(dr["EndDate"]).Length != 0)
                        CurrentReport.EndDate = SQLParser.D(dr["EndDate"]);
                    else
                        CurrentReport.EndDate = "";
                    CurrentReport.InvestorCode = SQLParser.T(dr["InvestorCode"]);
                    CurrentReport.SymbolCode = SQLParser.T(dr["SymbolCode"]);
                    CurrentReport.PortfolioCode = SQLParser.T(dr["PortfolioCode"]);
                    CurrentReport.CurrencyCode = SQLParser.T(dr["CurrencyCode"]);
                    CurrentReport.InvestorGroup = SQLParser.T(dr["InvestorGroup"]);
                    CurrentReport.ChooseType = SQLParser.T(dr["ChooseType"]);
                    CurrentReport.SortByCode = SQLParser.B(dr["SortByCode"]);
                    CurrentReport.ListInvestors = SQLParser.T(dr["ListInvestors"]);
                    CurrentReport.ListCategories = SQLParser.T(dr["ListCategories"]);
                    CurrentReport.ListPortfolios = SQLParser.T(dr["ListPortfolios"]);
                    CurrentReport.ListSymbols = SQLParser.T(dr["ListSymbols"]);
                    // Guards against a null list, because UpdateSimpleCriteria compares this value
                    // with "" and appends it to the criteria.
                    if (CurrentReport.ListSymbols == null) CurrentReport.ListSymbols = "";
                    CurrentReport.ListCurrencies = SQLParser.T(dr["ListCurrencies"]);
                    CurrentReport.Language = SQLParser.T(dr["Language"]);
                    CurrentReport.SourceType = SQLParser.T(dr["SourceType"]);
                    // Read from the layout row, but ReadColumnValues below overwrites Columns with
                    // the number of names actually found in ColName.
                    CurrentReport.Columns = (int)SQLParser.Tall(drli["Columns"]);
                    CurrentReport.ColName = SQLParser.T(drli["ColName"]);
                    CurrentReport.ColSize = SQLParser.T(drli["ColSize"]);
                    CurrentReport.ColType = SQLParser.T(drli["ColType"]);
                    CurrentReport.ColCaption = SQLParser.T(drli["ColCaption"]);
                    CurrentReport.ColField = SQLParser.T(drli["ColField"]);
                    // Multi-line column expressions are stored with "¤" in place of line breaks,
                    // and CRLF is restored here.
                    CurrentReport.ColField = CurrentReport.ColField.Replace("¤", "\r\n");
                    CurrentReport.ColDescription = SQLParser.T(drli["ColDescription"]);
                    CurrentReport.ColGroup = SQLParser.T(drli["ColGroup"]);
                    CurrentReport.ColCaptionProperties = SQLParser.T(drli["colCaptionProperties"]);
                    // An empty property string becomes one '~' per column, so splitting yields one
                    // entry per column. For example, Columns = 3 gives "~~~".
                    if (CurrentReport.ColCaptionProperties == "")
                        CurrentReport.ColCaptionProperties = new string('~', CurrentReport.Columns);
                    CurrentReport.ColFormulaProperties = SQLParser.T(drli["ColFormulaProperties"]);
                    // Same padding rule for formula properties.
                    if (CurrentReport.ColFormulaProperties == "")
                        CurrentReport.ColFormulaProperties = new string('~', CurrentReport.Columns);
                    // A fresh collection is created before ReadColumnValues fills it from the Col*
                    // strings and property strings set just above. Those must already be in place
                    // when it runs.
                    CurrentReport.ReportColumnCollection = new ColumnCollection();
                    ReadColumnValues(CurrentReport);
                    // Sort levels 1 to 5 use index 1 upward, and index 0 is not used. In the
                    // stored sort fields "¤" stands for a comma, so one level can hold a
                    // comma-separated expression.
                    for (int i = 1; i <= 5; i++)
                    {
                        CurrentReport.SortField[i] = SQLParser.T(dr["SortField" + i.ToString()]);
                        CurrentReport.SortField[i] = CurrentReport.SortField[i].Replace("¤", ",");
                        CurrentReport.Decending[i] = SQLParser.B(dr["Descending" + i.ToString()]);
                        CurrentReport.InsertSum[i] = SQLParser.B(dr["InsertSum" + i.ToString()]);
                        CurrentReport.SumProperties[i] = SQLParser.T(dr["SumProperties" + i.ToString()]);
                        CurrentReport.InsertHeader[i] = SQLParser.B(dr["InsertHeader" + i.ToString()]);
                        CurrentReport.HeaderProperties[i] = SQLParser.T(dr["HeaderProperties" + i.ToString()]);
                    }
                    //---------Sorting--------------
                    CurrentReport.SortField1 = CurrentReport.SortField[1];
                    CurrentReport.SortField2 = CurrentReport.SortField[2];
                    CurrentReport.SortField3 = CurrentReport.SortField[3];
                    CurrentReport.SortField4 = CurrentReport.SortField[4];
                    CurrentReport.SortField5 = CurrentReport.SortField[5];
                    // Level 6 has only a sort field, with no descending, sum or header flags. It
                    // is read outside the loop and copied back into SortField[6].
                    CurrentReport.SortField6 = SQLParser.T(dr["SortField6"]);
                    CurrentReport.SortField[6] = CurrentReport.SortField6;
                    CurrentReport.Descending1 = CurrentReport.Decending[1];
                    CurrentReport.Descending2 = CurrentReport.Decending[2];
                    CurrentReport.Descending3 = CurrentReport.Decending[3];
                    CurrentReport.Descending4 = CurrentReport.Decending[4];
                    CurrentReport.Descending5 = CurrentReport.Decending[5];
                    CurrentReport.InsertSum1 = CurrentReport.InsertSum[1];
                    CurrentReport.InsertSum2 = CurrentReport.InsertSum[2];
                    CurrentReport.InsertSum3 = CurrentReport.InsertSum[3];
                    CurrentReport.InsertSum4 = CurrentReport.InsertSum[4];
                    CurrentReport.InsertSum5 = CurrentReport.InsertSum[5];
                    CurrentReport.SumProperties1 = CurrentReport.SumProperties[1];
                    CurrentReport.SumProperties2 = CurrentReport.SumProperties[2];
                    CurrentReport.SumProperties3 = CurrentReport.SumProperties[3];
                    CurrentReport.SumProperties4 = CurrentReport.SumProperties[4];
                    CurrentReport.SumProperties5 = CurrentReport.SumProperties[5];
                    CurrentReport.InsertHeader1 = CurrentReport.InsertHeader[1];
                    CurrentReport.InsertHeader2 = CurrentReport.InsertHeader[2];
                    CurrentReport.InsertHeader3 = CurrentReport.InsertHeader[3];
                    CurrentReport.InsertHeader4 = CurrentReport.InsertHeader[4];
                    CurrentReport.InsertHeader5 = CurrentReport.InsertHeader[5];
                    CurrentReport.HeaderProperties1 = CurrentReport.HeaderProperties[1];
                    CurrentReport.HeaderProperties2 = CurrentReport.HeaderProperties[2];
                    CurrentReport.HeaderProperties3 = CurrentReport.HeaderProperties[3];
                    CurrentReport.HeaderProperties4 = CurrentReport.HeaderProperties[4];
                    CurrentReport.HeaderProperties5 = CurrentReport.HeaderProperties[5];
                    // "¤" becomes a comma here too. A non-empty GroupField makes LagRapportSQL add
                    // GROUP BY, and it marks the last sort level taken into the sort string.
                    CurrentReport.GroupField = SQLParser.T(dr["GroupField"]);
                    CurrentReport.GroupField = CurrentReport.GroupField.Replace("¤", ",");
                    CurrentReport.InsertGrandTotal = SQLParser.B(dr["InsertGrandTotal"]);
                    // Aggregate comes from the layout row, unlike the other sort and total
                    // settings, which come from the setup row.
                    CurrentReport.Aggregate = SQLParser.B(drli["Aggregate"]);
                    CurrentReport.GrandTotalProperties = SQLParser.T(dr["GrandTotalProperties"]);
                    CurrentReport.LineSpacingProperties = SQLParser.T(dr["LineSpacingProperties"]);
                    // An empty value or the bare ";LineSpacing=;" form is replaced by the full
                    // default property string with Tahoma 8.
                    if (CurrentReport.LineSpacingProperties.Length == 0 || CurrentReport.LineSpacingProperties == ";LineSpacing=;")
                        CurrentReport.LineSpacingProperties = "LineSpacing=;FontName=Tahoma;FontSize=8;FontBold=False;FontItalic=False;FontStrikeThru=False;FontUnderLine=False;ForeColor=0;Caption=;";

                    CurrentReport.PageBreakField = SQLParser.T(dr["PageBreakField"]);
                    // HasColumn covers setup tables that lack the newer columns. A missing column
                    // gives an empty or false default.
                    if (HasColumn(dr, "SortColumn"))
                        CurrentReport.SortColumn = SQLParser.T(dr["SortColumn"]);
                    else
                        CurrentReport.SortColumn = "";
                    if (HasColumn(dr, "SortColumnDescending"))
                        CurrentReport.SortColumnDescending = SQLParser.B(dr["SortColumnDescending"]);
                    else
                        CurrentReport.SortColumnDescending = false;
                    if (HasColumn(dr, "StartTotalField"))
                        CurrentReport.StartTotalField = SQLParser.T(dr["StartTotalField"]);
                    else
                        CurrentReport.StartTotalField = "";
                    if (HasColumn(dr, "FirstStartValue"))
                        CurrentReport.FirstStartValue = SQLParser.T(dr["FirstStartValue"]);
                    else
                        CurrentReport.FirstStartValue = "";

                    if (HasColumn(dr, "StartTotalText"))
                        CurrentReport.StartTotalText = SQLParser.T(dr["StartTotalText"]);
                    else
                        CurrentReport.StartTotalText = "";

                    // A present but empty TopN is treated as 0, the same as a missing column.
                    if (HasColumn(dr, "TopN"))
                    {
                        if(SQLParser.T(dr["TopN"])!="")
                            CurrentReport.TopN = (int)SQLParser.Tall(dr["TopN"]);
                        else
                            CurrentReport.TopN = 0;
                    }
                    else
                        CurrentReport.TopN = 0;
                    if (HasColumn(dr, "CollectReminding"))
                        CurrentReport.CollectReminding = SQLParser.B(dr["CollectReminding"]);
                    else
                        CurrentReport.CollectReminding = false;
                    if (HasColumn(dr, "CollectText"))
                        CurrentReport.CollectText = SQLParser.T(dr["CollectText"]);
                    else
                        CurrentReport.CollectText = "";

                    //-----Criteria (Advanced)-----------
                    CurrentReport.FieldName = SQLParser.T(dr["FieldName"]);
                    CurrentReport.Operator = SQLParser.T(dr["Operator"]);
                    CurrentReport.MultipleValues = SQLParser.B(dr["MultipleValues"]);
                    CurrentReport.MultipleList = SQLParser.T(dr["MultipleList"]);
                    CurrentReport.SQLString = SQLParser.T(dr["SQLString"]);
                    CurrentReport.Orientation = SQLParser.T(dr["Orientation"]);
                    CurrentReport.InsertCash = SQLParser.B(dr["InsertCash"]);
                    CurrentReport.InsertStock = SQLParser.B(dr["InsertStock"]);
                    CurrentReport.InsertBond = SQLParser.B(dr["InsertBond"]);
                    CurrentReport.InsertForeign = SQLParser.B(dr["InsertForeign"]);
                    CurrentReport.InsertOption = SQLParser.B(dr["InsertOption"]);
                    // With no else branch, a missing InsertFuture column keeps whatever value
                    // CurrentReport already held. The same applies to InsertUnpaid,
                    // HorizontalGridlines, OnlySelectedLanguage and CreatedByUser below.
                    if (HasColumn(dr, "InsertFuture"))
                        CurrentReport.InsertFuture = SQLParser.B(dr["InsertFuture"]);

                    CurrentReport.InsertAccrued = SQLParser.B(dr["InsertAccrued"]);
                    if (HasColumn(dr, "InsertUnpaid"))
                        CurrentReport.InsertUnpaid = SQLParser.B(dr["InsertUnpaid"]);
                    CurrentReport.InsertTotalROI = SQLParser.B(dr["InsertTotalROI"]);
                    CurrentReport.TWR = SQLParser.B(dr["TWR"]);
                    CurrentReport.TotalROIText = SQLParser.T(dr["TotalROIText"]);
                    CurrentReport.InsertROI = SQLParser.B(dr["InsertROI"]);
                    CurrentReport.ROISymbol = SQLParser.T(dr["ROISymbol"]);
                    CurrentReport.ROIText = SQLParser.T(dr["ROIText"]);
                    CurrentReport.ProfitLoss = SQLParser.B(dr["ProfitLoss"]);
                    CurrentReport.ProfitLossInterval = SQLParser.T(dr["ProfitLossInterval"]);
                    CurrentReport.InsertAddress = SQLParser.B(dr["InsertAddress"]);
                    // A database null is forced to false after conversion, whatever SQLParser.B
                    // returned for it.
                    if (dr["InsertAddress"] == DBNull.Value)
                        CurrentReport.InsertAddress = false;
                    CurrentReport.PrintHeader = SQLParser.B(dr["PrintHeader"]);
                    // ReportType comes back numeric from SQLParser.Tall and is cast to int.
                    CurrentReport.ReportType = (int)SQLParser.Tall(dr["ReportType"]);
                    if (HasColumn(dr, "HorizontalGridlines"))
                        CurrentReport.HorizontalGridlines = SQLParser.B(dr["HorizontalGridlines"]);
                    CurrentReport.VerticalGridlines = SQLParser.B(dr["VerticalGridlines"]);

                    if (HasColumn(dr, "OnlySelectedLanguage"))
                        CurrentReport.OnlySelectedLanguage = SQLParser.B(dr["OnlySelectedLanguage"]);
                    CurrentReport.UseLastUpdated = SQLParser.B(dr["UseLastUpdated"]);
                    if (HasColumn(drli, "CreatedByUser"))
                        CurrentReport.CreatedByUser = SQLParser.T(drli["CreatedByUser"]);
                    if (CurrentReport.CreatedByUser.Length == 0)
                        CurrentReport.CreatedByUser = "";
                    CurrentReport.Password = SQLParser.T(drli["Password"]);
                    // LastUsedDate is converted from its string form through Parse.ParseDate with
                    // the pattern string given here.
                    CurrentReport.LastUsedDate = Parse.ParseDate(drli["LastUsedDate"].ToString(), "mm.DD.yyyy");
                    // AutoID is cast to long, because SQLParser.Tall returns a numeric value wider
                    // than int.
                    CurrentReport.AutoID = (long)SQLParser.Tall(drli["AutoID"]);

                    CurrentReport.ShowWarningWhenAll = SQLParser.B(drli["ShowWarningWhenAll"]);
                    if (HasColumn(drli, "AddMemo"))
                        CurrentReport.AddMemo = SQLParser.B(drli["AddMemo"]);
                    else
                        CurrentReport.AddMemo = false;
                    CurrentReport.ReportTitleProperties = SQLParser.T(drli["ReportTitleProperties"]);
                    CurrentReport.ReportSetProperties = SQLParser.T(drli["ReportSetProperties"]);
                    CurrentReport.CompanyNameProperties = SQLParser.T(drli["CompanyNameProperties"]);
                    CurrentReport.LabelReportDateProperties = SQLParser.T(drli["LabelReportDateProperties"]);
                    CurrentReport.LabelStartDateProperties = SQLParser.T(drli["LabelStartDateProperties"]);
                    CurrentReport.LabelEndDateProperties = SQLParser.T(drli["LabelEndDateProperties"]);
                    CurrentReport.ReportDateProperties = SQLParser.T(drli["ReportDateProperties"]);
                    CurrentReport.StartDateProperties = SQLParser.T(drli["StartDateProperties"]);
                    CurrentReport.EndDateProperties = SQLParser.T(drli["EndDateProperties"]);
                    CurrentReport.ModuleProperties = SQLParser.T(drli["ModuleProperties"]);
                    CurrentReport.DescriptionProperties = SQLParser.T(drli["DescriptionProperties"]);
                    CurrentReport.CompanyLogoProperties = SQLParser.T(drli["CompanyLogoProperties"]);
                    CurrentReport.ReportTableProperties = SQLParser.T(drli["ReportTableProperties"]);
                    CurrentReport.PageNoProperties = SQLParser.T(drli["PageNoProperties"]);
                    CurrentReport.HeaderName = SQLParser.T(drli["HeaderName"]);
                    // Header fields are built here, before Address1 to Address6 Properties are
                    // reloaded on the next lines. HeaderFields' address entries therefore carry
                    // the earlier or defaulted address properties. AddressFields, built after the
                    // reload, carry the stored ones. UpdateHeaderFields also defaults
                    // GraphProperties, which the graph block below then overwrites from the row.
                    UpdateHeaderFields();
                    CurrentReport.Address1Properties = SQLParser.T(drli["Address1Properties"]);
                    CurrentReport.Address2Properties = SQLParser.T(drli["Address2Properties"]);
                    CurrentReport.Address3Properties = SQLParser.T(drli["Address3Properties"]);
                    CurrentReport.Address4Properties = SQLParser.T(drli["Address4Properties"]);
                    CurrentReport.Address5Properties = SQLParser.T(drli["Address5Properties"]);
                    CurrentReport.Address6Properties = SQLParser.T(drli["Address6Properties"]);
                    // Rebuilt after the six address property strings are loaded, so AddressFields
                    // uses the stored values.
                    UpdateAddressFields();
                    if (HasColumn(dr, "GraphField"))
                        CurrentReport.GraphField = SQLParser.T(dr["GraphField"]);
                    else
                        CurrentReport.GraphField = "";
                    if (HasColumn(dr, "GraphColumn1"))
                        CurrentReport.GraphColumn1 = SQLParser.T(dr["GraphColumn1"]);
                    else
                        CurrentReport.GraphColumn1 = "";
                    if (HasColumn(dr, "GraphColumn2"))
                        CurrentReport.GraphColumn2 = SQLParser.T(dr["GraphColumn2"]);
                    else
                        CurrentReport.GraphColumn2 = "";
                    if (HasColumn(dr, "GraphColumn3"))
                        CurrentReport.GraphColumn3 = SQLParser.T(dr["GraphColumn3"]);
                    else
                        CurrentReport.GraphColumn3 = "";
                    if (HasColumn(dr, "GraphColumn4"))
                        CurrentReport.GraphColumn4 = SQLParser.T(dr["GraphColumn4"]);
                    else
                        CurrentReport.GraphColumn4 = "";

                    if (HasColumn(dr, "GraphLabelColumn"))
                        CurrentReport.GraphLabelColumn = SQLParser.T(dr["GraphLabelColumn"]);
                    else
                        CurrentReport.GraphLabelColumn = "";
                    if (HasColumn(dr, "GraphSumText"))
                        CurrentReport.GraphSumText = SQLParser.T(dr["GraphSumText"]);
                    else
                        CurrentReport.GraphSumText = "";
                    // Numeric flag: any non-zero value counts as true.
                    if (HasColumn(dr, "GraphSumPercent"))
                        CurrentReport.GraphSumPercent = SQLParser.Tall(dr["GraphSumPercent"]) != 0 ? true : false;
                    else
                        CurrentReport.GraphSumPercent = false;
                    if (HasColumn(dr, "GraphProperties"))
                        CurrentReport.GraphProperties = SQLParser.T(dr["GraphProperties"]);
                    else
                        CurrentReport.GraphProperties = "";
                    if (HasColumn(dr, "RateGraphProperties"))
                        CurrentReport.RateGraphProperties = SQLParser.T(dr["RateGraphProperties"]);
                    else
                        CurrentReport.RateGraphProperties = "";
                    if (HasColumn(dr, "IncludeRateGraph"))
                        CurrentReport.IncludeRateGraph = SQLParser.B(dr["IncludeRateGraph"]);
                    else
                        CurrentReport.IncludeRateGraph = false;
                    if (HasColumn(dr, "PercentFromStart"))
                        CurrentReport.PercentFromStart = SQLParser.B(dr["PercentFromStart"]);
                    else
                        CurrentReport.PercentFromStart = false;
                    if (HasColumn(dr, "InsertInvestorROI"))
                        CurrentReport.InsertInvestorROI = SQLParser.B(dr["InsertInvestorROI"]);
                    else
                        CurrentReport.InsertInvestorROI = false;
                    if (HasColumn(dr, "RecalcInvestorValues"))
                        CurrentReport.RecalcInvestorValues = SQLParser.B(dr["RecalcInvestorValues"]);
                    else
                        CurrentReport.RecalcInvestorValues = false;
                    if (HasColumn(dr, "InvestorIsFund"))
                        CurrentReport.InvestorIsFund = SQLParser.B(dr["InvestorIsFund"]);
                    else
                        CurrentReport.InvestorIsFund = false;
                    if (HasColumn(drli, "ShowTrades"))
                        CurrentReport.ShowTrades = SQLParser.B(drli["ShowTrades"]);
                    else
                        CurrentReport.ShowTrades = false;

                    if (HasColumn(dr, "GraphSymbols"))
                        CurrentReport.GraphSymbols = SQLParser.T(dr["GraphSymbols"]);
                    else
                        CurrentReport.GraphSymbols = "";
                    if (HasColumn(dr, "GraphStart"))
                        CurrentReport.GraphStart = SQLParser.T(dr["GraphStart"]);
                    else
                        CurrentReport.GraphStart = "";
                    if (HasColumn(dr, "GraphEnd"))
                        CurrentReport.GraphEnd = SQLParser.T(dr["GraphEnd"]);
                    else
                        CurrentReport.GraphEnd = "";
                    if (HasColumn(dr, "GraphInterval"))
                        CurrentReport.GraphInterval = SQLParser.T(dr["GraphInterval"]);
                    else
                        CurrentReport.GraphInterval = "";
                    if (HasColumn(dr, "ShowGraphOnly"))
                        CurrentReport.ShowGraphOnly = SQLParser.B(dr["ShowGraphOnly"]);
                    else
                        CurrentReport.ShowGraphOnly = false;
                    //-----Output (Advanced)-------------
                    CurrentReport.FileFolder = SQLParser.T(drli["FileFolder"]);
                    // When MultiReport is set, the stored OutputAsFile is not applied and the
                    // current value stays.
                    if (!MultiReport)
                        CurrentReport.OutputAsFile = SQLParser.B(drli["OutputAsFile"]);
                    CurrentReport.OutputPerPagebreak = SQLParser.B(drli["OutputPerPagebreak"]);
                    CurrentReport.PrinterName = SQLParser.T(drli["PrinterName"]);
                    CurrentReport.OutputType = SQLParser.T(drli["OutputType"]);
                    // The OutputToHTML column is consulted only when no OutputType is stored.
                    if (CurrentReport.OutputType == "")
                        CurrentReport.OutputToHtml = SQLParser.B(drli["OutputToHTML"]);
                    // The stored number is cast directly to the EHtmlSettings enum.
                    CurrentReport.HTMLSettings = (ReportClass.EHtmlSettings)SQLParser.Tall(drli["HTMLSettings"]);
                    if (drli["eMailClient"] == null)
                        CurrentReport.eMailClient = 0;
                    else
                        CurrentReport.eMailClient = (int)SQLParser.Tall(drli["eMailClient"]);
                    CurrentReport.SendMail = SQLParser.B(drli["SendMail"]);
                    CurrentReport.SMTPAccount = SQLParser.T(drli["SMTPAccount"]);
                    CurrentReport.eMailClient = (int)SQLParser.Tall(drli["eMailClient"]);
                    CurrentReport.MsgSubject = SQLParser.T(drli["MsgSubject"]);
                    CurrentReport.MsgBody = SQLParser.T(drli["MsgBody"]);
                    // MailFormat is cast to int from the numeric value.
                    CurrentReport.MailFormat = (int)SQLParser.Tall(drli["MailFormat"]);
                }
                else
                    return false;
                return true;
            }
            catch (Exception e)
            {
                // Any conversion or lookup failure above ends here, with the message in LastError.
                CurrentReport.LastError = e.Message;
                return false;
            }
            
        }

        /// <summary>
        /// Creates default report setups from a template and saves them in English, Norwegian and
        /// Swedish. It returns how many of the three saves succeeded, from 0 to 3.
        /// ReadColumnsFromFile must have run first, because the default columns are looked up in
        /// BaseReportColumnList.
        /// </summary>
        public int CreateNewReport(string sDBName,string sReportName)
        {
            int iResult = 0;
            CurrentReport.LastError = "";
            string sError = "";
            // No templates loaded: 0 is returned without an error message.
            if (BaseReportList.Count == 0) return 0;
            try
            {

                //--Start fill CurrentReport
                CurrentReport = new ReportClass();
                CurrentReport.ReportColumnCollection = new ColumnCollection();
                // Same lookup as GetReport: module plus English name.
                CurrentReport.ReportBase = BaseReportList.Where(r => r.Module == sDBName && r.EnglishName == sReportName).FirstOrDefault();
                var baseRep = CurrentReport.ReportBase;
                if (CurrentReport.ReportBase == null)
                {
                    // This message is set on the new instance created just above.
                    CurrentReport.LastError = string.Format("There is no base report of Module {0} and report name {1}!",sDBName, sReportName);
                    return 0;
                }
                CurrentReport.Module = sDBName;
                CurrentReport.ReportName = sReportName;
                // The English set name is "Default " plus the requested name, and the language is
                // English.
                CurrentReport.ReportSet = "Default " + sReportName;
                CurrentReport.ReportLanguage = Languages.English;
                // The date string follows the current culture's short date format.
                CurrentReport.StartDate = new DateTime(1990, 1, 1).ToShortDateString();
                CurrentReport.EndDate = "";
                CurrentReport.Language = Languages.English;
                // Builds the English column strings. Undefined column names are collected as
                // message text, and those columns are skipped.
                sError += UpdateColumnCollection(baseRep, Languages.English);
                // Sort levels come from the comma-separated template Sorting. The array is resized
                // to 6, so levels with no entry read as null and become "". For example, Sorting
                // "Investor,Symbol DESC" gives SortField[1] "Investor" and SortField[2] "Symbol"
                // with Decending[2] true. Entries past the sixth are dropped, and only the first
                // five are used.
                string[] Sorting = baseRep.Sorting.Split(',');
                List<string> Sums = baseRep.SumFields.Split(',').ToList();
                Array.Resize(ref Sorting, 6);
                for (int i = 1; i <= 5; i++)
                {
                    CurrentReport.SortField[i] = Sorting[i - 1] != null ? Sorting[i - 1] : "";
                    // "¤" is turned into a comma only after splitting on commas. A template writes
                    // commas inside a single sort expression as "¤".
                    CurrentReport.SortField[i] = CurrentReport.SortField[i].Replace("¤", ",");
                    // A trailing " DESC", in any case, sets the descending flag and is cut from
                    // the field text with Parse.LeftBut.
                    if (CurrentReport.SortField[i].ToUpper().EndsWith(" DESC"))
                    {
                        CurrentReport.Decending[i] = true;
                        CurrentReport.SortField[i] = Parse.LeftBut(CurrentReport.SortField[i], 4);
                    }
                    else
                        CurrentReport.Decending[i] = false;
                    // A sum line is set for a level when its field, with DESC removed, exactly
                    // matches an entry in the template's comma-separated SumFields.
                    CurrentReport.InsertSum[i] = Sums.Contains(CurrentReport.SortField[i]);
                    CurrentReport.SumProperties[i] = ";FontBold=-1;";
                    // Header is a level count. For example, Header = 2 turns on headers for levels
                    // 1 and 2 only.
                    CurrentReport.InsertHeader[i] = baseRep.Header >= i;
                    CurrentReport.HeaderProperties[i] = ";FontBold=-1;";
                }
                CurrentReport.SortField1 = CurrentReport.SortField[1]; CurrentReport.SortField2 = CurrentReport.SortField[2]; CurrentReport.SortField3 = CurrentReport.SortField[3]; CurrentReport.SortField4 = CurrentReport.SortField[4]; CurrentReport.SortField5 = CurrentReport.SortField[5]; CurrentReport.SortField6 = "";
                // Level 6 is left empty for a new report.
                CurrentReport.SortField[6] = CurrentReport.SortField6;
                CurrentReport.Descending1 = CurrentReport.Decending[1]; CurrentReport.Descending2 = CurrentReport.Decending[2]; CurrentReport.Descending3 = CurrentReport.Decending[3]; CurrentReport.Descending4 = CurrentReport.Decending[4]; CurrentReport.Descending5 = CurrentReport.Decending[5];
                CurrentReport.InsertSum1 = CurrentReport.InsertSum[1]; CurrentReport.InsertSum2 = CurrentReport.InsertSum[2]; CurrentReport.InsertSum3 = CurrentReport.InsertSum[3]; CurrentReport.InsertSum4 = CurrentReport.InsertSum[4]; CurrentReport.InsertSum5 = CurrentReport.InsertSum[5];
                CurrentReport.SumProperties1 = CurrentReport.SumProperties[1]; CurrentReport.SumProperties2 = CurrentReport.SumProperties[2]; CurrentReport.SumProperties3 = CurrentReport.SumProperties[3]; CurrentReport.SumProperties4 = CurrentReport.SumProperties[4]; CurrentReport.SumProperties5 = CurrentReport.SumProperties[5];
                CurrentReport.InsertHeader1 = CurrentReport.InsertHeader[1]; CurrentReport.InsertHeader2 = CurrentReport.InsertHeader[2]; CurrentReport.InsertHeader3 = CurrentReport.InsertHeader[3]; CurrentReport.InsertHeader4 = CurrentReport.InsertHeader[4]; CurrentReport.InsertHeader5 = CurrentReport.InsertHeader[5];
                CurrentReport.HeaderProperties1 = CurrentReport.HeaderProperties[1]; CurrentReport.HeaderProperties2 = CurrentReport.HeaderProperties[2]; CurrentReport.HeaderProperties3 = CurrentReport.HeaderProperties[3]; CurrentReport.HeaderProperties4 = CurrentReport.HeaderProperties[4]; CurrentReport.HeaderProperties5 = CurrentReport.HeaderProperties[5];
                CurrentReport.GroupField = baseRep.GroupField;
                CurrentReport.GroupField = CurrentReport.GroupField.Replace("¤", ",");
                // Any non-zero template GrandTotal turns the grand total on.
                CurrentReport.InsertGrandTotal = baseRep.GrandTotal != 0;
                CurrentReport.Aggregate = false;
                CurrentReport.GrandTotalProperties = "";
                CurrentReport.LineSpacingProperties = "";
                CurrentReport.LineSpacingProperties = "LineSpacing=;FontName=Tahoma;FontSize=8;FontBold=False;FontItalic=False;FontStrikeThru=False;FontUnderLine=False;ForeColor=0;Caption=;";
                // The page break field is taken straight from the template.
                CurrentReport.PageBreakField = baseRep.PageBreak;
                CurrentReport.ReportType = 1;
                CurrentReport.HorizontalGridlines = true;
                CurrentReport.VerticalGridlines = true;
                CurrentReport.ShowOnlyNotApproved = false;
                CurrentReport.AddToFavorites = false;
                CurrentReport.UseDataBound = false;
                // The current user is recorded as the creator.
                CurrentReport.CreatedByUser = SettingsRepository.CurrentUser;
                if (CurrentReport.CreatedByUser.Length == 0)
                    CurrentReport.CreatedByUser = "";
                CurrentReport.Password = "";
                // A template Direction of -1 selects landscape, and any other value portrait.
                if (baseRep.Direction == -1)
                    CurrentReport.Orientation = ReportOrientation.OrientationLandscape;
                else
                    CurrentReport.Orientation = ReportOrientation.OrientationPortrait;

                CurrentReport.UseLastUpdated = true;
                // On a fresh ReportClass these property strings start unset, so UpdateHeaderFields
                // fills in its default layouts. The header and address lists are then built from
                // those defaults.
                UpdateHeaderFields();
                UpdateAddressFields();
                //--End fill CurrentReport  

                string sSaveRepSet = CurrentReport.ReportSet; string sSaveRepLang = CurrentReport.Language;
                //--Save in english
                CurrentReport.ReportSet = "Default " + baseRep.EnglishName;
                CurrentReport.Language = Languages.English;
                if (SaveCurrentReport()) iResult++;
                //--Save in norwegian
                CurrentReport.ReportSet = "Standard " + baseRep.NorwegianName;
                CurrentReport.Language = Languages.Norsk;
                sError += UpdateColumnCollection(baseRep, Languages.Norsk);
                if (SaveCurrentReport()) iResult++;
                //--Save in swedish
                CurrentReport.ReportSet = "Standard " + baseRep.SwedishName;
                CurrentReport.Language = Languages.Svenska;
                sError += UpdateColumnCollection(baseRep, Languages.Svenska);
                if (SaveCurrentReport()) iResult++;
                //--Restore after saving in norwegian & swedish 
                CurrentReport.ReportSet = sSaveRepSet; CurrentReport.Language = sSaveRepLang;
                return iResult;
            }
            catch (Exception err)
            {
                // On an exception, the count of saves done so far is returned, and LastError holds
                // the message.
                CurrentReport.LastError = err.Message;
                return iResult;
            }
        }
        /// <summary>
        /// Rebuilds CurrentReport's column strings from the template's DefaultColumns in the given
        /// language and parses them into the collection. It returns the concatenated messages for
        /// column names missing from BaseReportColumnList.
        /// </summary>
        private string UpdateColumnCollection(BaseReport baseRep, string language)
        {
            string error = "";
            // A trailing ';' is trimmed on the template itself, so the split below yields no empty
            // last name. For example, "Investor;Value;" gives ["Investor","Value"].
            if (CurrentReport.ReportBase.DefaultColumns.Right(1) == ";")
                CurrentReport.ReportBase.DefaultColumns = CurrentReport.ReportBase.DefaultColumns.LeftBut(1);
            string[] reportColumnArray = CurrentReport.ReportBase.DefaultColumns.Split(';');
            // All Col* strings are reset so this call's columns replace, rather than extend, the
            // previous language's columns.
            CurrentReport.ReportColumnCollection = new ColumnCollection();
            CurrentReport.ColName = "";
            CurrentReport.ColCaption = "";
            CurrentReport.ColDescription = "";
            CurrentReport.ColField = "";
            CurrentReport.ColGroup = "";
            CurrentReport.ColType = "";
            CurrentReport.ColSize = "";
            // Each default name is matched on ColNameInter. A name with no definition adds a
            // message and is skipped, so the report can end up with fewer columns than
            // DefaultColumns lists.
            for (int colNo = 0; colNo < reportColumnArray.Length; colNo++)
            {
                var col = BaseReportColumnList.Where(c => c.ColNameInter == reportColumnArray[colNo]).FirstOrDefault();
                if (col == null)
                {
                    error += string.Format("The report column {0} is not defined in the ReportColumns{1}.xml file!",reportColumnArray[colNo], baseRep.Module);
                    continue;
                }
                //--Set right style for Norwegian,Swedish,English;default english
                if (language == Languages.Norsk)
                {
                    CurrentReport.ColName += col.ColNameLocal + ";";
                    CurrentReport.ColCaption += col.ColCaptionLocal + ";";
                    CurrentReport.ColDescription += col.ColDescriptionLocal + ";"; ;
                }
                else if (language == Languages.Svenska)
                {
                    CurrentReport.ColName += col.ColNameSwedish + ";";
                    CurrentReport.ColCaption += col.ColCaptionSwedish + ";";
                    CurrentReport.ColDescription += col.ColDescriptionSwedish + ";"; ;
                }
                else
                {
                    CurrentReport.ColName += col.ColNameInter + ";";
                    CurrentReport.ColCaption += col.ColCaptionInter + ";";
                    CurrentReport.ColDescription += col.ColDescriptionInter + ";"; ;
                }

                // Field expressions are separated by '~' while the other lists use ';'.
                // ReadColumnValues picks '~' for ColField whenever the string contains one.
                CurrentReport.ColField += col.ColField + "~";
                CurrentReport.ColGroup += col.ColGroup+";";
                CurrentReport.ColType += col.ColType+";";
                CurrentReport.ColSize += col.ColSize.ToString()+";";
            }
            // Parses the freshly built strings into ReportColumnCollection and sets Columns to the
            // name count.
            ReadColumnValues(CurrentReport);
            return error;
        }
        /// <summary>
        /// Lists the table-qualified database fields available to the current report, with a
        /// leading "" entry for a blank choice. Each comma-separated entry of the template's Fields
        /// must contain a '.', because the table name is everything before it. For example,
        /// "Transactions.*" contributes "Transactions.&lt;field&gt;" for every field
        /// DatabaseRepository returns for Transactions.
        /// </summary>
        public List<string> GetReportDatabaseFields()
        {
            List<string> FieldList = CurrentReport.ReportBase.Fields.Split(',').ToList();
            List<string> DatabaseFieldList = new List<string>();
            DatabaseFieldList.Add("");
            foreach (string FieldsTable in FieldList)
            {
                // An entry without a '.' makes IndexOf return -1, and Substring then throws.
                string FieldStr = FieldsTable.Substring(0, FieldsTable.IndexOf("."));
                var tempDBFieldList = DatabaseRepository.GetDatabaseFieldList(Modules.Total, FieldStr);
                for (int i = 0; i < tempDBFieldList.Count; i++)
                    tempDBFieldList[i] = FieldStr + "." + tempDBFieldList[i];
                DatabaseFieldList.AddRange(tempDBFieldList);
            }
            return DatabaseFieldList;
        }
        /// <summary>
        /// Same as GetReportDatabaseFields, but it maps each qualified field to its type, with ""
        /// mapped to string. If Fields names the same table twice, the second Add of a key throws.
        /// </summary>
        public Dictionary<string, Type> GetReportDatabaseDictionary()
        {
            List<string> FieldList = CurrentReport.ReportBase.Fields.Split(',').ToList();
            Dictionary<string, Type> DatabaseFieldDict = new Dictionary<string, Type>();
            DatabaseFieldDict.Add("", typeof(string));
            foreach (string FieldsTable in FieldList)
            {
                string FieldStr = FieldsTable.Substring(0, FieldsTable.IndexOf("."));
                foreach (var d in DatabaseRepository.GetDatabaseFieldDictionary(Modules.Total, FieldStr))
                {
                    DatabaseFieldDict.Add(FieldStr + "." + d.Key, d.Value);
                }
            }
            return DatabaseFieldDict;
        }
        /// <summary>
        /// Splits the report's delimited column strings into the collection's arrays and rebuilds
        /// one ReportColumn per name. Each string's trailing separator is trimmed with LeftBut(1)
        /// before splitting. The number of names decides the column count. The caption,
        /// description, field, group, type and size arrays must have at least as many entries, or
        /// indexing in the loop throws.
        /// </summary>
        public void ReadColumnValues(ReportClass Parent)
        {
            Parent.ReportColumnCollection.ColNames = Parent.ColName.LeftBut(1).Split(';');
            Parent.ReportColumnCollection.ColCaptions = Parent.ColCaption.LeftBut(1).Split(';');
            Parent.ReportColumnCollection.ColDescriptions = Parent.ColDescription.LeftBut(1).Split(';');
            // Stored field lists may be separated by '~' or by ';'. The presence of any '~'
            // selects the '~' form.
            if (Parent.ColField.Contains('~'))
                Parent.ReportColumnCollection.ColFields = Parent.ColField.LeftBut(1).Split('~');
            else
                Parent.ReportColumnCollection.ColFields = Parent.ColField.LeftBut(1).Split(';');
            Parent.ReportColumnCollection.ColGroups = Parent.ColGroup.LeftBut(1).Split(';');
            Parent.ReportColumnCollection.ColTypes = Parent.ColType.LeftBut(1).Split(';');
            // A trailing ';' is added when missing so the trim-then-split yields only the real
            // sizes. Each size must parse as an int, or int.Parse throws.
            if (Parent.ColSize.Right(1) != ";")
               Parent.ColSize+=";";
            string[] Size2 = Parent.ColSize.LeftBut(1).Split(';');
            Parent.ReportColumnCollection.ColSizes = Array.ConvertAll(Size2, s => int.Parse(s));
            int iChange = 0;
            // Property strings are padded with '~' until they hold at least one per column. For
            // example, with 3 names and "a~", 2 more '~' are added to give "a~~~", which trims and
            // splits to ["a","",""].
            if (Parent.ColCaptionProperties.Where(c => c == '~').Count() < Parent.ReportColumnCollection.ColNames.Length)
            {
               iChange = Parent.ReportColumnCollection.ColNames.Length - Parent.ColCaptionProperties.Where(c => c == '~').Count();
                Parent.ColCaptionProperties += new string('~', iChange);
            }
            if (Parent.ColFormulaProperties.Where(c => c == '~').Count() < Parent.ReportColumnCollection.ColNames.Length)
            {
                iChange = Parent.ReportColumnCollection.ColNames.Length - Parent.ColFormulaProperties.Where(c => c == '~').Count();
                Parent.ColFormulaProperties += new string('~', iChange);
            }
            Parent.ReportColumnCollection.ColCaptionProperties = Parent.ColCaptionProperties.LeftBut(1).Split('~');
            Parent.ReportColumnCollection.ColFormulaProperties = Parent.ColFormulaProperties.LeftBut(1).Split('~');
            // The column list is rebuilt from scratch, so edits made directly to ReportColumns are
            // lost unless SetColumnValues wrote them back into the strings first.
            Parent.ReportColumnCollection.ReportColumns.Clear();
            Parent.ReportColumnCollection.Columns = Parent.ReportColumnCollection.ColNames.Length;
            // Columns on the report is reset to the parsed count, overriding any stored Columns
            // value.
            Parent.Columns = Parent.ReportColumnCollection.Columns;
            for (int i = 0; i < Parent.ReportColumnCollection.ColNames.Length; i++)
            {
                ReportColumn RepCol = new ReportColumn();
                RepCol.ColNameInter = Parent.ReportColumnCollection.ColNames[i];
                RepCol.ColCaptionInter = Parent.ReportColumnCollection.ColCaptions[i];
                RepCol.ColDescriptionInter = Parent.ReportColumnCollection.ColDescriptions[i];
                // The stored strings hold one language only, so the same text goes into the Inter,
                // Local and Swedish slots.
                RepCol.ColNameLocal = Parent.ReportColumnCollection.ColNames[i];
                RepCol.ColCaptionLocal = Parent.ReportColumnCollection.ColCaptions[i];
                RepCol.ColDescriptionLocal = Parent.ReportColumnCollection.ColDescriptions[i];
                RepCol.ColNameSwedish = Parent.ReportColumnCollection.ColNames[i];
                RepCol.ColCaptionSwedish = Parent.ReportColumnCollection.ColCaptions[i];
                RepCol.ColDescriptionSwedish = Parent.ReportColumnCollection.ColDescriptions[i];
                // The parsed caption comes from Parser.SettInnSQL with this repository as context.
                RepCol.ColCaptionParsed = Parser.SettInnSQL(Parent.ReportColumnCollection.ColCaptions[i], this);
                RepCol.ColField = Parent.ReportColumnCollection.ColFields[i];
                RepCol.ColGroup = Parent.ReportColumnCollection.ColGroups[i];
                RepCol.ColType = Parent.ReportColumnCollection.ColTypes[i];
                RepCol.ColSize = Parent.ReportColumnCollection.ColSizes[i];
                RepCol.ColCaptionProperties = Parent.ReportColumnCollection.ColCaptionProperties[i];
                RepCol.ColFormulaProperties = Parent.ReportColumnCollection.ColFormulaProperties[i];
                Parent.ReportColumnCollection.ReportColumns.Add(RepCol);
            }
        }
        /// <summary>
        /// Joins the collection's columns back into the report's delimited strings. It is the
        /// inverse of ReadColumnValues. Each string ends with its separator so the trim-then-split
        /// in ReadColumnValues round-trips. For example, two columns named A and B give ColName
        /// "A;B;". Only the Inter texts are written.
        /// </summary>
        public void SetColumnValues(ReportClass Parent)
        {
            Parent.ColName = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColNameInter).ToArray())+';'.ToString();
            Parent.ColCaption = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColCaptionInter).ToArray()) + ';'.ToString();
            Parent.ColDescription = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColDescriptionInter).ToArray()) + ';'.ToString();
            // Fields and both property lists use '~', the others ';', matching what
            // ReadColumnValues expects.
            Parent.ColField = string.Join('~'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColField).ToArray()) + '~'.ToString();
            Parent.ColGroup = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColGroup).ToArray()) + ';'.ToString();
            Parent.ColType = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColType).ToArray()) + ';'.ToString();
            Parent.ColSize = string.Join(';'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColSize.ToString()).ToArray()) + ';'.ToString();
            Parent.ColCaptionProperties = string.Join('~'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColCaptionProperties).ToArray()) + '~'.ToString();
            Parent.ColFormulaProperties = string.Join('~'.ToString(), Parent.ReportColumnCollection.ReportColumns.Select(c => c.ColFormulaProperties).ToArray()) + '~'.ToString();


        }
        /// <summary>
        /// Reports whether any current column caption, once parsed with SettInnSQL, equals the
        /// given text. UpdateReportDataTable uses it to decide which result columns to keep. Each
        /// call parses every caption again.
        /// </summary>
        public bool IsReportColumn(string sColCaption)
        {
            for (int i = 0; i <= CurrentReport.ReportColumnCollection.ColCaptions.GetUpperBound(0); i++)
                if (Parser.SettInnSQL(CurrentReport.ReportColumnCollection.ColCaptions[i], this) == sColCaption)
                    return true;
            return false;
        }

        /// <summary>
        /// Fills default layout property strings for header, address, table, graph and page number
        /// elements that are unset or lack a "Left=" entry. It then builds HeaderFields and a
        /// one-row SELECT of their values as HeaderQuery, and rebuilds ReportHeaderTable's columns.
        /// It must run before UpdateReportHeaderTable, which runs HeaderQuery.
        /// </summary>
        public void UpdateHeaderFields()
        {
            //--If the repname are not set use defaults
            if (CurrentReport.ReportTitleProperties == null || CurrentReport.ReportTitleProperties == "" || CurrentReport.ReportTitleProperties.Contains("Left=")==false)
                CurrentReport.ReportTitleProperties = "Caption='<Report Title>';Left=31,978;Top=1,133;Height=7,648;Width=39,411;Alignment=2;FontName='Arial';FontBold=0;FontItalic=0;FontSize=16;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.ReportSetProperties == null || CurrentReport.ReportSetProperties == "" || CurrentReport.ReportSetProperties.Contains("Left=") == false)
                CurrentReport.ReportSetProperties = "Caption='<Report set for the Report>';Left=31,978;Top=9,064;Height=2,408;Width=39,411;Alignment=2;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.CompanyNameProperties == null || CurrentReport.CompanyNameProperties == "" || CurrentReport.CompanyNameProperties.Contains("Left=") == false)
                CurrentReport.CompanyNameProperties = "Caption='<Company Name>';Left=31,978;Top=11,897;Height=2,974;Width=39,411;Alignment=2;FontName='Arial';FontBold=0;FontItalic=0;FontSize=10;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.ModuleProperties == null || CurrentReport.ModuleProperties == "" || CurrentReport.ModuleProperties.Contains("Left=") == false)
                CurrentReport.ModuleProperties = "Caption='<Module Name>';Left=53,296;Top=15,296;Height=2,408;Width=18,093;Alignment=2;FontName='Arial';FontBold=0;FontItalic=0;FontSize=10;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.LabelReportDateProperties == null || CurrentReport.LabelReportDateProperties == "" || CurrentReport.LabelReportDateProperties.Contains("Left=") == false)
                CurrentReport.LabelReportDateProperties = "Caption='Date :';Left=31,978;Top=15,296;Height=2,408;Width=7,994;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.ReportDateProperties == null || CurrentReport.ReportDateProperties == "" || CurrentReport.ReportDateProperties.Contains("Left=") == false)
                CurrentReport.ReportDateProperties = "Caption='<Report Date>';Left=39,832;Top=15,296;Height=2,408;Width=10,799;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.LabelStartDateProperties == null || CurrentReport.LabelStartDateProperties == "" || CurrentReport.LabelStartDateProperties.Contains("Left=") == false)
                CurrentReport.LabelStartDateProperties = "Caption='Start Date :';Left=31,978;Top=17,562;Height=2,408;Width=7,994;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.StartDateProperties == null || CurrentReport.StartDateProperties == "" || CurrentReport.StartDateProperties.Contains("Left=") == false)
                CurrentReport.StartDateProperties = "Caption='<Start Date>';Left=39,832;Top=17,562;Height=2,408;Width=10,799;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.LabelEndDateProperties == null || CurrentReport.LabelEndDateProperties == "" || CurrentReport.LabelEndDateProperties.Contains("Left=") == false)
                CurrentReport.LabelEndDateProperties = "Caption='End Date :';Left=53,296;Top=17,562;Height=2,408;Width=7,433;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.EndDateProperties == null || CurrentReport.EndDateProperties == "" || CurrentReport.EndDateProperties.Contains("Left=") == false)
                CurrentReport.EndDateProperties = "Caption='<End Date>';Left=60,589;Top=17,562;Height=2,408;Width=10,799;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.DescriptionProperties == null || CurrentReport.DescriptionProperties == "" || CurrentReport.DescriptionProperties.Contains("Left=") == false)
                CurrentReport.DescriptionProperties = "Caption='<Description for the criteria set>';Left=71,809;Top=23,227;Height=6,94;Width=27,069;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.CompanyLogoProperties == null || CurrentReport.CompanyLogoProperties == "" || CurrentReport.CompanyLogoProperties.Contains("Left=") == false)
                CurrentReport.CompanyLogoProperties = "Left=80,785;Top=1,133;Height=17,421;Width=16,83;FileName='';Visible=-1;";
            if (CurrentReport.Address1Properties == null || CurrentReport.Address1Properties == "" || CurrentReport.Address1Properties.Contains("Left=") == false)
                CurrentReport.Address1Properties = "Caption='<Address : Name>';Left=1,683;Top=15,296;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.Address2Properties == null || CurrentReport.Address2Properties == "" || CurrentReport.Address2Properties.Contains("Left=") == false)
                CurrentReport.Address2Properties = "Caption='<Address : Road>';Left=1,683;Top=17,562;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.Address3Properties == null || CurrentReport.Address3Properties == "" || CurrentReport.Address3Properties.Contains("Left=") == false)
                CurrentReport.Address3Properties = "Caption='<Address : POBox>';Left=1,683;Top=19,828;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.Address4Properties == null || CurrentReport.Address4Properties == "" || CurrentReport.Address4Properties.Contains("Left=") == false)
                CurrentReport.Address4Properties = "Caption='<Address : Address City>';Left=1,683;Top=22,094;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.Address5Properties == null || CurrentReport.Address5Properties == "" || CurrentReport.Address5Properties.Contains("Left=") == false)
                CurrentReport.Address5Properties = "Caption='<Address : Country>';Left=1,683;Top=24,361;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.Address6Properties == null || CurrentReport.Address6Properties == "" || CurrentReport.Address6Properties.Contains("Left=") == false)
                CurrentReport.Address6Properties = "Caption='<Address : Attention Person>';Left=1,683;Top=26,627;Height=2,408;Width=29,313;Alignment=0;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";
            if (CurrentReport.ReportTableProperties == null || CurrentReport.ReportTableProperties == "" || CurrentReport.ReportTableProperties.Contains("Left=") == false)
                CurrentReport.ReportTableProperties = "Left=1,683;Top=31,159;Height=65;Width=97,257;Alignment=0;FontName='Arial';FontBold=-1;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;Visible=-1;BackColor=&H8000000F&;";
            if (CurrentReport.GraphProperties == null || CurrentReport.GraphProperties == "" || CurrentReport.GraphProperties.Contains("Left=") == false)
                CurrentReport.GraphProperties = "Left=1,683;Top=31,159;Height=65;Width=97,257;Alignment=0;FontName='Arial';FontBold=-1;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;Visible=-1;BackColor=&H8000000F&;";
            if (CurrentReport.PageNoProperties == null || CurrentReport.PageNoProperties == "" || CurrentReport.PageNoProperties.Contains("Left=") == false)
                CurrentReport.PageNoProperties = "Caption='=CStr(Globals!PageNumber)&\"/\"&CStr(Globals!TotalPages)';Left=1,683;Top=97;Height=2,408;Width=10;Alignment=1;FontName='Arial';FontBold=0;FontItalic=0;FontSize=8;FontUnderline=0;FontStrikethru=0;ForeColor=&H80000008&;Visible=-1;";


            // The list is recreated on each call, so repeated calls do not duplicate entries.
            CurrentReport.HeaderFields = new List<HeaderField>();
            List<HeaderField> HeaderList = CurrentReport.HeaderFields;
            // Text values are the Caption entry read out of each property string with
            // Property.PropertyGet.
            HeaderList.Add(new HeaderField { Name = "ReportTitle", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.ReportTitleProperties, "Caption"), Tag = CurrentReport.ReportTitleProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "ReportSet", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.ReportSetProperties, "Caption"), Tag = CurrentReport.ReportSetProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "LabelReportDate", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.LabelReportDateProperties, "Caption"), Tag = CurrentReport.LabelReportDateProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "LabelStartDate", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.LabelStartDateProperties, "Caption"), Tag = CurrentReport.LabelStartDateProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "LabelEndDate", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.LabelEndDateProperties, "Caption"), Tag = CurrentReport.LabelEndDateProperties, DataType = typeof(string) });
            // The report date is today, and the start and end dates are parsed from the report's
            // date strings. A null StartDate falls back to 1990-01-01 and a null EndDate to today.
            HeaderList.Add(new HeaderField { Name = "ReportDate", Value = DateTime.Now.Date, Tag = CurrentReport.ReportDateProperties, DataType = typeof(DateTime) });
            HeaderList.Add(new HeaderField { Name = "StartDate", Value = Parse.ParseDate(CurrentReport.StartDate ?? new DateTime(1990, 1, 1).Date.ToShortDateString(), "mm.DD.yyyy"), Tag = CurrentReport.StartDateProperties, DataType = typeof(DateTime) });
            HeaderList.Add(new HeaderField { Name = "EndDate", Value = Parse.ParseDate(CurrentReport.EndDate ?? DateTime.Now.Date.ToShortDateString(), "mm.DD.yyyy"), Tag = CurrentReport.EndDateProperties, DataType = typeof(DateTime) });
            HeaderList.Add(new HeaderField { Name = "Module", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.ModuleProperties, "Caption"), Tag = CurrentReport.ModuleProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "Description", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.DescriptionProperties, "Caption"), Tag = CurrentReport.DescriptionProperties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "CompanyName", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.CompanyNameProperties, "Caption"), Tag = CurrentReport.CompanyNameProperties, DataType = typeof(string) });
            // Address values are left empty here; only their layout properties are carried in Tag.
            HeaderList.Add(new HeaderField { Name = "AddressName", Value = "", Tag = CurrentReport.Address1Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AddressRoad", Value = "", Tag = CurrentReport.Address2Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "POBox", Value = "", Tag = CurrentReport.Address3Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AddressCity", Value = "", Tag = CurrentReport.Address4Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "Country", Value = "", Tag = CurrentReport.Address5Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AttensionPerson", Value = "", Tag = CurrentReport.Address6Properties, DataType = typeof(string) });
            // The page number entry is flagged as a footer field, unlike the others.
            HeaderList.Add(new HeaderField { Name = "PageNo", Value = CommonUtilsCore.Property.PropertyGet(CurrentReport.PageNoProperties, "Caption"), Tag = CurrentReport.PageNoProperties, DataType = typeof(string),IsFooterField=true });

            // Placeholder captions are replaced with report data. A default title becomes the
            // report name, a default set caption the report set, and a default module caption the
            // module.
            if (HeaderList.First(f => f.Name == "ReportTitle").Value.ToString().StartsWith("<Report Title"))
                HeaderList.First(f => f.Name == "ReportTitle").Value = CurrentReport.ReportName;
            if (HeaderList.First(f => f.Name == "ReportSet").Value.ToString().StartsWith("<Report set"))
                HeaderList.First(f => f.Name == "ReportSet").Value = CurrentReport.ReportSet;
            if (HeaderList.First(f => f.Name == "Module").Value.ToString().StartsWith("<Module Name"))
                HeaderList.First(f => f.Name == "Module").Value = CurrentReport.Module;
            var Company = (HeaderList.First(f => f.Name == "CompanyName"));
            // The company placeholder must match exactly, unlike the StartsWith tests, and is
            // replaced with the company from the general setup.
            if (Company.Value.ToString() == "<Company Name>")
                Company.Value = SettingsRepository.GeneralSetup.Company;

            // A default description placeholder is cleared instead of being printed.
            if (HeaderList.First(f => f.Name == "Description").Value.ToString().StartsWith("<Description") )
                HeaderList.First(f => f.Name == "Description").Value = "";

            // Each field becomes "'value' As Name," with quotes doubled. For example, a title of
            // Q1 'draft' gives "'Q1 ''draft''' As ReportTitle,". DateTime values are first turned
            // into strings with the "dd.MM.yyyy" pattern.
            string HeaderSQL = "SELECT ";
            // Columns are cleared and re-added with the same names and types as the query aliases,
            // so the header table layout matches HeaderQuery.
            ReportHeaderTable.Columns.Clear();
            foreach (var t in HeaderList)
            {
                string test = t.Value.ToString();
                if (t.DataType == typeof(DateTime))
                    test = CommonUtilsCore.Parse.ParseDateToString(((DateTime)t.Value).Date.ToString(), "dd.MM.yyyy").ToString();
                HeaderSQL += "'" + EscapeSql(test) + "' As " + t.Name + ",";
                ReportHeaderTable.Columns.Add(t.Name, t.DataType);
            }
            // Drops the trailing comma left by the loop.
            HeaderSQL = HeaderSQL.LeftBut(1);
            CurrentReport.HeaderQuery = HeaderSQL;
        }
        /// <summary>
        /// Builds AddressFields for the six address lines and stores a SELECT of their values as
        /// AddressQuery. Every value is the empty string here, so the query has six empty-string
        /// columns named AddressName to AttensionPerson.
        /// </summary>
        public void UpdateAddressFields()
        {
            CurrentReport.AddressFields = new List<HeaderField>();
            List<HeaderField> HeaderList = CurrentReport.AddressFields;
            HeaderList.Add(new HeaderField { Name = "AddressName", Value = "", Tag = CurrentReport.Address1Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AddressRoad", Value = "", Tag = CurrentReport.Address2Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "POBox", Value = "", Tag = CurrentReport.Address3Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AddressCity", Value = "", Tag = CurrentReport.Address4Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "Country", Value = "", Tag = CurrentReport.Address5Properties, DataType = typeof(string) });
            HeaderList.Add(new HeaderField { Name = "AttensionPerson", Value = "", Tag = CurrentReport.Address6Properties, DataType = typeof(string) });

            string AddressSQL = "SELECT ";
            foreach (var t in HeaderList)
            {
                string test = t.Value.ToString();
                if (t.DataType == typeof(DateTime))
                    test = CommonUtilsCore.Parse.ParseDateToString(((DateTime)t.Value).Date.ToString(), "dd.MM.yyyy").ToString();
                // Each entry adds "'value' As Name,", and the final comma is trimmed below.
                AddressSQL += "'" + test + "' As " + t.Name + ",";
            }
            AddressSQL = AddressSQL.LeftBut(1);
            CurrentReport.AddressQuery = AddressSQL;
        }
        /// <summary>
        /// Sets AddToFavorites on the current report's ReportSetup row, using -1 for true and 0 for
        /// false. The row is matched on module, report name, report set and Language, with quotes
        /// escaped. It returns true when at least one row was updated.
        /// </summary>
        public bool SetFavoritesFlag(bool addToFavorites)
        {
            int iVal = 0;
            if (addToFavorites)
                iVal = -1;
            string sCriteria = "[Module]='" + EscapeSql(CurrentReport.Module) + "' AND ReportName='" + EscapeSql(CurrentReport.ReportName) + "' AND ReportSet='" + EscapeSql(CurrentReport.ReportSet) + "' AND Language='" + EscapeSql(CurrentReport.Language) + "'";
            return DatabaseHandler.Databases.ServiceBase.UpdateTable("ReportSetup", "AddToFavorites=" + iVal.ToString(), sCriteria) > 0;
        }

        /// <summary>
        /// Runs the report with LeaveTempViews = false.
        /// </summary>
        public string UpdateReportDataTable()
        {
            return UpdateReportDataTable(false);
        }

        /// <summary>
        /// Runs the current report. It builds the sort string, resolves the start and end dates,
        /// builds and executes the SQL, then keeps only the report's columns. It returns "" on
        /// success or an error text beginning with "--".
        /// </summary>
        public string UpdateReportDataTable(bool LeaveTempViews)
        {
            CurrentReport.LastError = "";
            CurrentReport.SortStr = "";
            // Sort fields from level 1 upward are joined with commas, stopping after the level
            // that equals a non-empty GroupField. For example, SortField[1] "Investor" and [2]
            // "Symbol" with GroupField "Symbol" give "Investor,Symbol". LagRapportSQL uses this
            // for ORDER BY and GROUP BY.
            for (int i = 1; (i <= CurrentReport.SortField.GetUpperBound(0)); i++)
            {
                if (CurrentReport.SortField[i].Length > 0)
                {
                    if (CurrentReport.SortStr.Length != 0)
                        CurrentReport.SortStr += ",";
                    CurrentReport.SortStr += CurrentReport.SortField[i];
                }
                if ((CurrentReport.SortField[i] == CurrentReport.GroupField) && (CurrentReport.GroupField != ""))
                    break;
            }
            // Empty dates are filled in before parsing: the start becomes 1990-01-01 and the end
            // today, in the current culture's short format.
            if (CurrentReport.StartDate == null || CurrentReport.StartDate == "") CurrentReport.StartDate = System.Convert.ToDateTime("01.01.1990").ToShortDateString();
            if (CurrentReport.EndDate == null || CurrentReport.EndDate == "") CurrentReport.EndDate = System.DateTime.Now.ToShortDateString();
            // ParseRep supplies concrete dates for resolving date expressions. A date containing «
            // is an expression, so ParseRep gets a fixed fallback for it (1990-01-01 or today). A
            // plain date is parsed directly.
            ReportSettings ParseRep = new ReportSettings();
            if (CurrentReport.StartDate.Contains("«"))
                ParseRep.ReportStartDate = System.Convert.ToDateTime("01.01.1990");
            else
                ParseRep.ReportStartDate = CommonUtilsCore.Parse.ParseDate(CurrentReport.StartDate, "mm.DD.yyyy");
            if (CurrentReport.EndDate.Contains("«"))
                ParseRep.ReportEndDate = System.DateTime.Now.Date;
            else
                ParseRep.ReportEndDate = CommonUtilsCore.Parse.ParseDate(CurrentReport.EndDate, "mm.DD.yyyy");
            // Both date strings are passed through the total database's SQL parser with ParseRep
            // before parsing. The results are stored on this repository before the SQL is built,
            // because GetSelectStr passes this repository to Parser.SettInnSQL.
            this.ReportStartDate = CommonUtilsCore.Parse.ParseDate(DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, ParseRep, CurrentReport.StartDate), "mm.DD.yyyy");
            this.ReportEndDate = CommonUtilsCore.Parse.ParseDate(DatabaseHandler.Databases.TotalBase.SQLParse.ParseSQL(DatabaseHandler.Databases.TotalBase, ParseRep, CurrentReport.EndDate), "mm.DD.yyyy");
            // Builds the full query. It relies on SortStr computed above and on SimpleCriteria as
            // last set by UpdateSimpleCriteria.
            string sSQL = LagRapportSQL();
            // Opens the report connection only if it is closed, so an already open connection is
            // reused.
            if (ReportConnection.Connection.State == ConnectionState.Closed)
                ReportConnection.Connection.Open();
            // The connection's parser rewrites the SQL and then runs it. The final statement is
            // kept in ReportQuery for diagnostics.
            sSQL = ReportConnection.SQLParse.SQLReplace(sSQL);
            DataTable dt = ReportConnection.SQLParse.SQLConv(ReportConnection, this, sSQL);
            CurrentReport.ReportQuery = ReportConnection.SQLStatement;
            // Errors are detected either from "Error:" in the executed statement or from a
            // non-empty ErrorMessage. ReportDataTable and the data set are then left unchanged.
            if (ReportConnection.SQLStatement.Contains("Error:") || (ReportConnection.ErrorMessage ?? "") != "")
            {
                CurrentReport.LastError = "--" + ReportConnection.ErrorMessage + Environment.NewLine + ReportConnection.SQLStatement;
                return CurrentReport.LastError;
            }
            else
            {
                // Captions are copied first because removing columns while enumerating dt.Columns
                // would change the collection during the loop.
                TempValues.DetaljertKolonne = new string[dt.Columns.Count];
                int i = 0;
                foreach (DataColumn dc in dt.Columns)
                {
                    TempValues.DetaljertKolonne[i] = dc.Caption;
                    i++;
                }
                for (int k = 0; k <= TempValues.DetaljertKolonne.GetUpperBound(0); k++)
                {
                    // Keeps SumFormula and GroupFormula helper columns, the page break column, and
                    // any column whose caption matches a report column. Every other column is
                    // removed, including Header_ and _Group columns unless a report caption equals
                    // them.
                    if (!TempValues.DetaljertKolonne[k].Contains("SumFormula") && !TempValues.DetaljertKolonne[k].Contains("GroupFormula") && TempValues.DetaljertKolonne[k] != CurrentReport.PageBreakField && !IsReportColumn(TempValues.DetaljertKolonne[k]))
                        dt.Columns.Remove(TempValues.DetaljertKolonne[k]);
                }
                // The result replaces ReportDataTable, and the data set is rebuilt with it and the
                // current header table.
                ReportDataTable = dt;
                ReportDataSet.Tables.Clear();
                ReportDataSet.Tables.Add(ReportDataTable);
                ReportDataSet.Tables.Add(ReportHeaderTable);
                return "";
            }

        }
        /// <summary>
        /// Turns text into a name without separators or symbols. For example, "Value %/Cost"
        /// becomes "ValuePercent_Cost": % becomes "Percent", / becomes "_", and spaces are removed.
        /// </summary>
        private string ReplaceSpecialChars(string replaceText)
        {
            return replaceText.Replace(".", "_").Replace("%", "Percent").Replace("*", "x").Replace("/", "_").Replace("#", "_").Replace("&", "And").Replace(",", "_").Replace("\"", "_").Replace(" ", "");
        }
        //********************************* Lag rapport *********************************

        private string LagRapportSQL()
        {
            // Builds the report SELECT from group columns, address header columns, the column
            // list, the template's tables and criteria, extra restrictions, optional GROUP BY and
            // ORDER BY. It is called only from UpdateReportDataTable, after CurrentReport.SortStr
            // has been computed there.
            string SortStr, ReportSQLString, RestrictionsStr, GroupStr, sCriteria, InvestorSQL;
            int i, start, end;

            // Reset here and filled below with one entry per sort level that has a header or a
            // sum.
            CurrentReport.GroupingFields = new List<ReportColumn>();
            // GetSelectStr also re-parses the column strings and rebuilds SumFormulaColumns.
            CurrentReport.SelectStr = GetSelectStr();
            // Free-form SQL from the report is wrapped as " And (...)" so it adds to the template
            // criteria.
            if ((CurrentReport.SQLString?? "").Length > 0)
            {
                RestrictionsStr = " And (" + CurrentReport.SQLString + ")";
            }
            else
            {
                RestrictionsStr = "";
            }

            // SimpleCriteria already begins with " AND", so it is appended as is.
            if (SimpleCriteria.Length > 0)
            {
                RestrictionsStr += SimpleCriteria;
            }
            // The visible-investor restriction applies only when the template's Fields contains
            // "ADDRESS.*", case-insensitively, and its Tables mention "ADDRESS.". Its Address.
            // references are redirected to AddressCreditor or AddressDebtor when the restriction
            // aliases one of those tables.
            if (SettingsRepository.VisibleInvestorSQL.Length > 0 && CurrentReport.ReportBase.Fields.ToUpper().IndexOf("ADDRESS.*") >= 0)
            {
                InvestorSQL = SettingsRepository.VisibleInvestorSQL;
                if (InvestorSQL.ToUpper().Contains("AS ADDRESSCREDITOR"))
                    InvestorSQL = InvestorSQL.ReplaceEx("Address.", "AddressCreditor.");
                if (InvestorSQL.ToUpper().Contains("AS ADDRESSDEBTOR"))
                    InvestorSQL = InvestorSQL.ReplaceEx("Address.", "AddressDebtor.");
                if (CurrentReport.ReportBase.Tables.ToUpper().Contains("ADDRESS."))
                    RestrictionsStr += InvestorSQL;
            }
            // GROUP BY repeats the sort string. Every non-aggregated column must therefore be in
            // SortStr or be wrapped by GetSelectStr.
            if (CurrentReport.GroupField != "")
            {
                GroupStr = " GROUP BY " + CurrentReport.SortStr;
            }
            else
            {
                GroupStr = "";
            }
            SortStr = CurrentReport.SortStr;
            string SelectGroup = "";
            // With an address table, header columns named Header_* are added for the address
            // details. Under grouping they are wrapped in Min() so they are valid in a grouped
            // query.
            if ((CurrentReport.ReportBase?.AddressTable??"") != "")
            {
                SelectGroup = "Address.ShortCode Header_ShortCode,Address.Name Header_AddressName,Address.AddressRoad Header_AddressRoad,Address.POBox Header_POBox,Address.AddressCity Header_AddressCity,Address.Country Header_Country,Address.AttensionPerson Header_AttensionPerson,";
                if (CurrentReport.GroupField != "")
                {
                    SelectGroup = "Min(Address.ShortCode) Header_ShortCode,Min(Address.Name) Header_AddressName,Min(Address.AddressRoad) Header_AddressRoad,Min(Address.POBox) Header_POBox,Min(Address.AddressCity) Header_AddressCity,Min(Address.Country) Header_Country,Min(Address.AttensionPerson) Header_AttensionPerson,";
                }
                // AddressCodeField, set by UpdateSimpleCriteria, takes priority. Its table part is
                // written back into the template's AddressTable. For example,
                // "AddressFund.ShortCode" gives "AddressFund", so the columns read
                // "AddressFund.Name Header_AddressName" and so on.
                if ((CurrentReport.AddressCodeField ?? "") != "")
                {
                    CurrentReport.ReportBase.AddressTable = CommonUtilsCore.Parse.Left(CurrentReport.AddressCodeField, CurrentReport.AddressCodeField.IndexOf("."));
                }
                SelectGroup = SelectGroup.Replace("Address.", CurrentReport.ReportBase.AddressTable + ".");
                SelectGroup = SelectGroup.Replace("AttAdrTableForReplace", "Address");
            }

            // For each sort level with a header or sum, a column is selected as "field
            // [Name_Group]", where the name is the text after the first '.' with "_Group"
            // appended. For example, "Address.ShortCode" becomes "Address.ShortCode
            // [ShortCode_Group],". Like the sort string, the loop stops at the group field.
            string GroupStr2 = "";
            SortStr = "";
            for (i = 1; (i <= CurrentReport.SortField.GetUpperBound(0)); i++)
            {
                if ((CurrentReport.SortField[i].Length > 0))
                {
                    if (SortStr != "")
                    {
                        SortStr = SortStr + ",";
                    }

                    SortStr = SortStr + CurrentReport.SortField[i];
                    if ((CurrentReport.InsertHeader[i] || CurrentReport.InsertSum[i]))
                    {
                        ReportColumn ReportCol = new ReportColumn();
                        string sColName = CurrentReport.SortField[i].Substring(CurrentReport.SortField[i].IndexOf(".") + 1) + "_Group";
                        ReportCol.ColCaptionInter = sColName;
                        ReportCol.ColNameInter = sColName;
                        ReportCol.ColField = CurrentReport.SortField[i];
                        CurrentReport.GroupingFields.Add(ReportCol);
                        GroupStr2 = GroupStr2 + ReportCol.ColField + " [" + ReportCol.ColNameInter + "]";
                        GroupStr2 += ",";
                    }
                }

                if ((CurrentReport.SortField[i] == CurrentReport.GroupField) && (CurrentReport.GroupField != ""))
                {
                    break;
                }
            }
            // Assembly order: group columns, address columns, report columns, then FROM Tables
            // WHERE Criteria, restrictions and GROUP BY. The template Criteria must be a valid
            // WHERE expression on its own, because the restrictions only append to it.
            ReportSQLString = "SELECT " + GroupStr2 + SelectGroup + CurrentReport.SelectStr + " FROM " + CurrentReport.ReportBase.Tables + " WHERE " + CurrentReport.ReportBase.Criteria + " " + RestrictionsStr + GroupStr;
            // ORDER BY is added only when a sort string exists.
            if ((CurrentReport.SortStr ?? "") != "")
            {
                ReportSQLString += " ORDER BY " + CurrentReport.SortStr;
            }

            // When the query mentions tOpening or Transactions.BuyDate, joins starting from
            // Transactions read DetailedTransactions aliased as Transactions, so the existing
            // column references still resolve.
            if ((SQLParser.InStr(ReportSQLString, "tOpening") > 0) || SQLParser.InStr(ReportSQLString, "Transactions.BuyDate") > 0)
            {
                ReportSQLString = ReportSQLString.ReplaceEx("Transactions INNER JOIN", "DetailedTransactions Transactions INNER JOIN");
                ReportSQLString = ReportSQLString.ReplaceEx("Transactions LEFT JOIN", "DetailedTransactions Transactions LEFT JOIN");
            }
            //--Format output
            sCriteria = ReportSQLString;
            // Looks for the first '{' and the '}' that follows it. The span is handled only when
            // it starts past position 1 and closes after it opens.
            start = end = -1;
            if (SQLParser.InStr(sCriteria, "{") >= 0)
            {
                start = SQLParser.InStr(sCriteria, "{");
                end = SQLParser.InStr(start, sCriteria, "}", true);
            }

            if ((start > 1) && (end > start))
            {
                string outPut = sCriteria.Substring(start,(end - start + 1));
                bool bIsDate = false, bisNumber = false;
                string northToEng = outPut;
                // A ",DATE}", ",NUMBER}" or ",TEXT}" ending marks the type of the braced value.
                // The date and number flags select how the replacement text is converted.
                if (SQLParser.InStr(outPut, ",DATE}") > 0)
                {
                    northToEng = outPut.Substring(0, SQLParser.InStr(outPut, ",DATE}") - 1) + "}";
                    bIsDate = true;
                }

                if (SQLParser.InStr(outPut, ",NUMBER}") > 0)
                {
                    northToEng = outPut.Substring(0, SQLParser.InStr(outPut, ",NUMBER}") - 1) + "}";
                    bisNumber = true;
                }
                if (SQLParser.InStr(outPut, ",TEXT}") > 0)
                {
                    northToEng = outPut.Substring(0, SQLParser.InStr(outPut, ",TEXT}") - 1) + "}";
                }
                string sReplacement = "";
                if (bIsDate)
                    sReplacement = SQLParser.d2(sReplacement);
                if (bisNumber)
                    sReplacement = SQLParser.Tall2(sReplacement);
                // The whole braced span, type suffix included, is replaced in the query text.
                sCriteria = sCriteria.ReplaceEx(outPut, sReplacement);

            }
            //--Ends Format output

            return sCriteria;
        }
        /// <summary>
        /// Runs HeaderQuery from UpdateHeaderFields on the report connection and replaces
        /// ReportHeaderTable with the result. ReportDataSet picks up the new table on the next
        /// UpdateReportDataTable call.
        /// </summary>
        public void UpdateReportHeaderTable()
        {
            DataTable dt = ReportConnection.FillDataTable(CurrentReport.HeaderQuery);
            ReportHeaderTable = dt;
        }
        /// <summary>
        /// Tests for a column by indexing the row and catching the exception thrown for an unknown
        /// name. It returns false on any exception.
        /// </summary>
        private bool HasColumn(DataRow row, string ColumnName)
        {
            try
            {
                var data = row[ColumnName];
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, for example "it's"
        /// becomes "it''s". Null in gives null out, and string concatenation turns that into an
        /// empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
        /// <summary>
        /// Builds the comma-separated select list with one "expression As [caption]" per report
        /// column. Field text is scanned for " As " segments: a SumFormula segment becomes a weight
        /// column, and other segments are helper columns resolved by HelpColumnUtils. Under
        /// grouping, non-aggregated expressions are wrapped according to the letters in the column
        /// type. GroupField and PageBreakField are prepended when missing.
        /// </summary>
        private string GetSelectStr()
        {
            string SelectStr = "";


            // Reset on each call so repeated runs do not accumulate weight columns.
            CurrentReport.ReportColumnCollection.SumFormulaColumns = new List<ReportColumn>();
            // With no columns the list stays empty, apart from the group and page break fields
            // added at the end.
            if (CurrentReport.Columns > 0)
            {
                // Re-parses from the delimited strings, so edits made only in
                // ReportColumnCollection are discarded unless SetColumnValues ran first.
                ReadColumnValues(CurrentReport);
                string[] ColSize = CurrentReport.ColSize.Split(';');
                int kolonnecom, kolonneslu = -1, kolonnefir = -1;
                int i;
                // Sizes are read again from ColSize, one per group entry, through SQLParser.Tall.
                for (i = 0; (i < CurrentReport.ReportColumnCollection.ColGroups.GetLength(0)); i++)
                {
                    CurrentReport.ReportColumnCollection.ColSizes[i] = (int)SQLParser.Tall(ColSize[i]);
                }

                // The type list is split without trimming, so it carries one extra trailing entry.
                // Indexing by column number below is unaffected.
                CurrentReport.ReportColumnCollection.ColTypes = CurrentReport.ColType.Split(';');

                string Col, ColFunc = "", Coltmp = "";
                SelectStr = "";
                for (int j = 0; j <= CurrentReport.Columns - 1; j++)
                {
                    // The collection's captions are replaced by their parsed text, which is also
                    // used as the column alias.
                    CurrentReport.ReportColumnCollection.ColCaptions[j] = Parser.SettInnSQL(CurrentReport.ReportColumnCollection.ColCaptions[j], this);
                    Col = CurrentReport.ReportColumnCollection.ColCaptions[j];
                    ColFunc = CurrentReport.ReportColumnCollection.ColFields[j];
                    Coltmp = CurrentReport.ReportColumnCollection.ColTypes[j];
                    string SumFormula = "";
                    string SumFormula_Org = "";
                    // A type containing "B" on a column whose field is just "1" has the B removed,
                    // so that column skips the B-specific handling below.
                    if (Coltmp.Contains("B") && ColFunc == "1")//Boolean col, remove it
                        Coltmp = Coltmp.Replace("B", "");
                    // Double spaces are collapsed to one, as in "x  As y", so the " As " search
                    // below finds those segments.
                    ColFunc = ColFunc.Replace("  ", " ");
                    kolonnecom = -1;
                    List<HelpColumn> globalColList = new List<HelpColumn>();
                    do
                    {
                        // Each pass finds the next " As " after the previous one. The segment runs
                        // from the start found by FindColumnStart to the next comma, or to the end
                        // for the last segment. The alias after " As " decides how the segment is
                        // treated.
                        kolonnecom = SQLParser.InStr(kolonnecom + 1, ColFunc, " As ");
                        if (kolonnecom >= 0)
                        {
                            kolonneslu = SQLParser.InStr(kolonnecom, ColFunc, ",");
                            if (kolonneslu < 0)
                            { //--Handle last column
                                kolonneslu = ColFunc.Length;
                            }

                            kolonnefir = SQLParser.FindColumnStart(ColFunc, kolonnecom);
                            if (kolonnefir > 0)
                                kolonnefir++;
                            string func = ColFunc.Substring( kolonnefir,kolonnecom - kolonnefir);
                            string ColComp = ColFunc.Substring(kolonnecom + 4, kolonneslu - kolonnecom - 4);
                            // A SumFormula alias marks the segment's expression as the weight for
                            // this column. The weight is kept as its own column named caption plus
                            // "SumFormula" and remembered for the wrapping below. Under grouping
                            // the segment is cut out of the expression; otherwise only the alias
                            // is renamed to the bracketed weight name.
                            if (ColComp == "SumFormula")
                            {
                                SumFormula_Org = "[" + Col + "SumFormula]";
                                ColComp = SumFormula_Org;

                                ReportColumn SumCol = new ReportColumn();
                                SumCol.ColCaptionInter = Col + "SumFormula";
                                SumCol.ColCaptionParsed = Parser.SettInnSQL(SumCol.ColCaptionInter, this);
                                SumCol.ColNameInter = SumCol.ColCaptionInter;

                                SumCol.ColField = func;
                                SumCol.ColType = Coltmp;
                                CurrentReport.ReportColumnCollection.SumFormulaColumns.Add(SumCol);
                                SumFormula = func;
                                SumFormula = SQLParser.ReplaceEx(0, SumFormula, " As " + SumFormula_Org, "", 1);
                                if (CurrentReport.GroupField != "")
                                {
                                    ColFunc = CommonUtilsCore.Parse.Replace(ColFunc, kolonnefir, kolonneslu, "");
                                    if (ColFunc.Trim().Left(1) == ",")
                                        ColFunc = ColFunc.Substring(1);
                                }
                                else
                                    ColFunc = ColFunc.ReplaceEx(" SumFormula", " " + SumFormula_Org);
                            }
                            else
                            {
                                // Any other aliased segment becomes a helper column. When helpers
                                // exist, the last helper's formula, with the others substituted
                                // in, becomes the column expression.
                                HelpColumn HColumn = new HelpColumn();
                                HColumn.HelpColFunc = func;
                                HColumn.HelpColName = ColComp;
                                globalColList.Add(HColumn);
                            }
                            // Keeps the scan index in range after the expression may have shrunk.
                            if (kolonnecom < 0)
                            {
                                kolonnecom = 0;
                            }
                            if (kolonnecom > ColFunc.Length)
                            {
                                kolonnecom = -1;
                            }
                        }
                    }
                    while ((kolonnecom >= 0));
                    if ((ColFunc.Length > 0))
                    {
                        if ((SelectStr.Length != 0))
                        {
                            SelectStr = SelectStr + ",";
                        }
                        if (globalColList.Count > 0)
                        {
                            string lastFormula = ((XMLHelpColumn)globalColList.Last()).HelpColFunc;
                            HelpColumnUtils.AddDependencies(globalColList);
                            ColFunc = HelpColumnUtils.ReplaceGlobalColumns(lastFormula, globalColList);
                        }
                        bool bAggregate = false;
                        // Only with grouping: an expression that already uses SUM, MIN, MAX,
                        // COUNT, AVG or STDEV is treated as aggregated and is not wrapped again.
                        if (CurrentReport.GroupField != "")
                        {
                            if (ColFunc.ToUpper().Contains("SUM("))
                                bAggregate = true;
                            if (ColFunc.ToUpper().Contains("MIN("))
                                bAggregate = true;
                            if (ColFunc.ToUpper().Contains("MAX("))
                                bAggregate = true;
                            if (ColFunc.ToUpper().Contains("COUNT("))
                                bAggregate = true;
                            if (ColFunc.ToUpper().Contains("AVG("))
                                bAggregate = true;
                            if (ColFunc.ToUpper().Contains("STDEV("))
                                bAggregate = true;
                            if (bAggregate == false)
                            {
                                // For a "W" column the value is multiplied by the weight plus a
                                // tiny offset. Combined with the division below, this yields
                                // Sum(weight·value)/Sum(weight), a weighted average whose divisor
                                // stays non-zero when all weights are zero.
                                if (Coltmp.Contains("W"))
                                    ColFunc = "(" + SumFormula + "+0.0000001)*" + ColFunc;
                            }

                            // Expressions that call any function from ReportFunctions, matched on
                            // the text up to its '(', are also left unwrapped.
                            bool bAggregate2 = ReportFunctions.GetFunctionList().Any(s => ColFunc.Contains(s.Substring(0, s.IndexOf('(') + 1)));
                            if ((bAggregate == false) && (ColFunc.ToUpper().Contains("SELECT ") == false) && (bAggregate2==false))
                            {
                                bool bAlreadyInGroup = false;
                                // An expression equal to a sort field up to the group level is
                                // already in GROUP BY and is not wrapped.
                                for (i = 1; (i <= 5); i++)
                                {
                                    if (CurrentReport.SortField[i] == ColFunc)
                                    {
                                        bAlreadyInGroup = true;
                                    }
                                    if (CurrentReport.SortField[i] == CurrentReport.GroupField)
                                    {
                                        break;
                                    }
                                }

                                if (!bAlreadyInGroup)
                                {
                                    string RightBracket = ")";
                                    if (ColFunc.ToUpper().Contains(" AS "))
                                    {
                                        RightBracket = ColFunc.Substring(ColFunc.ToUpper().IndexOf(" AS "));
                                    }

                                    // Wrapping by type letter: W gives a weighted sum divided by
                                    // the summed weight, with a separate Sum of the weight column
                                    // in front. S gives Sum, D gives Max, and any other type gives
                                    // Min.
                                    if (Coltmp.Contains("W"))
                                    {
                                        ColFunc = "Sum(" + ColFunc + RightBracket;
                                        if (SumFormula != "")
                                        {
                                            if (ColFunc.Right(RightBracket.Length) == RightBracket)
                                            {
                                                ColFunc = ColFunc.Left(ColFunc.Length - RightBracket.Length + 1);
                                            }
                                            ColFunc = ColFunc + "/Sum(" + SumFormula + "+0.0000001)";
                                            ColFunc = "Sum(" + SumFormula + ") As " + SumFormula_Org + "," + ColFunc;
                                        }
                                    }
                                    else if (Coltmp.Contains("S"))
                                    {
                                        ColFunc = "Sum(" + ColFunc + RightBracket;
                                        if (SumFormula != "")
                                        {
                                            if (ColFunc.Right(RightBracket.Length) == RightBracket)
                                            {
                                                ColFunc = ColFunc.Left(ColFunc.Length - RightBracket.Length + 1);

                                            }
                                            if (Coltmp.Contains("B"))
                                            {
                                                int FirstLeftBracket = ColFunc.IndexOf("(") + 1;
                                                ColFunc = ColFunc.Left(FirstLeftBracket) + SumFormula + "*" + ColFunc.Substring(FirstLeftBracket) + "/(" + ColFunc + "+0.0000001) As " + SumFormula_Org + "," + ColFunc + "," + ColFunc;
                                            }
                                        }
                                    }
                                    else if (Coltmp.Contains("D"))
                                    {
                                        ColFunc = "Max(" + ColFunc + RightBracket + "";
                                    }
                                    else
                                    {
                                        ColFunc = "Min(" + ColFunc + RightBracket + "";
                                    }
                                }
                            }
                            else if ((bAggregate == true) && (SumFormula != ""))
                            {
                                if (Coltmp.Contains("B"))
                                {
                                    ColFunc = "Sum(" + SumFormula + ") As " + SumFormula_Org + "," + ColFunc;
                                }
                            }
                        }
                        // Each column is aliased with its parsed caption in brackets.
                        // UpdateReportDataTable matches result columns on these captions.
                        SelectStr = SelectStr + ColFunc + " As [" + Col + "]";
                    }
                }
            }

            // Cutting segments out can leave doubled commas, which are collapsed here.
            if (SelectStr.Contains(",,"))
            {
                while (SelectStr.Contains(",,"))
                {
                    SelectStr = SelectStr.ReplaceEx(",,", ",");
                }
            }
            // The group field is put first when it does not already appear as a selected item or
            // an alias source.
            if (CurrentReport.GroupField != null && CurrentReport.GroupField.Length > 0 && !SelectStr.Contains(CurrentReport.GroupField + ",") && !SelectStr.Contains(CurrentReport.GroupField + " As "))
            {
                SelectStr = CurrentReport.GroupField + "," + SelectStr;
            }

            // The page break field is also added when missing, because UpdateReportDataTable keeps
            // that column for paging.
            if (CurrentReport.PageBreakField != null && CurrentReport.PageBreakField.Length > 0 && !SelectStr.Contains(CurrentReport.PageBreakField) && !SelectStr.Contains(CurrentReport.PageBreakField + ",") && !SelectStr.Contains(CurrentReport.PageBreakField + " As "))
            {
                SelectStr = CurrentReport.PageBreakField + "," + SelectStr;
            }

            return SelectStr;
        }

        /// <summary>
        /// Rebuilds SimpleCriteria from the report's single codes and list filters. It then renames
        /// the generic field names to the columns of the tables the template uses. It also sets
        /// AddressCodeField, which LagRapportSQL reads. It must run after the report is loaded and
        /// before UpdateReportDataTable if the codes should apply.
        /// </summary>
        public void UpdateSimpleCriteria()
        {

            SimpleCriteria = "";
            // Each non-empty code adds " AND Field='value'" with quotes doubled. For example,
            // InvestorCode "A1" and SymbolCode "XYZ" give " AND Investor='A1' AND Symbol='XYZ'".
            SimpleCriteria += CurrentReport.InvestorCode != "" ? " AND Investor='" + EscapeSql(CurrentReport.InvestorCode) + "'" : "";
            SimpleCriteria += CurrentReport.SymbolCode != "" ? " AND Symbol='" + EscapeSql(CurrentReport.SymbolCode) + "'" : "";
            SimpleCriteria += CurrentReport.PortfolioCode != "" ? " AND Portfolio.Code='" + EscapeSql(CurrentReport.PortfolioCode) + "'" : "";
            SimpleCriteria += CurrentReport.CurrencyCode != "" ? " AND Currency='" + EscapeSql(CurrentReport.CurrencyCode) + "'" : "";
            SimpleCriteria += CurrentReport.InvestorGroup != "" ? " AND InvestorGroup='" + EscapeSql(CurrentReport.InvestorGroup) + "'" : "";
            if (SimpleCriteria.EndsWith(" AND "))
                SimpleCriteria = SimpleCriteria.LeftBut(5);
            // List filters are appended as they are stored, so each must carry its own leading
            // AND.
            SimpleCriteria += CurrentReport.ListInvestors != "" ? CurrentReport.ListInvestors : "";
            SimpleCriteria += CurrentReport.ListSymbols != "" ? CurrentReport.ListSymbols : "";
            SimpleCriteria += CurrentReport.ListPortfolios != "" ? CurrentReport.ListPortfolios : "";
            SimpleCriteria += CurrentReport.ListCurrencies != "" ? CurrentReport.ListCurrencies : "";

            string CodeField = "";
            // Without a template only the generic names remain.
            if (CurrentReport.ReportBase != null)
            {
                // Later matches override earlier ones here, so the last address table in this
                // order that Fields mentions wins, unlike ReadReportsFromFile's first-match rule.
                // For example, Fields with "AddressFund." turns "Investor='A1'" into
                // "AddressFund.ShortCode='A1'".
                if (CurrentReport.ReportBase.Fields.Contains("Address."))
                    CodeField = "Address.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressFund."))
                    CodeField = "AddressFund.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressCounterpart."))
                    CodeField = "AddressCounterpart.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressCreditor."))
                    CodeField = "AddressCreditor.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressDebtor."))
                    CodeField = "AddressDebtor.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressBroker."))
                    CodeField = "AddressBroker.ShortCode";
                if (CurrentReport.ReportBase.Fields.Contains("AddressIssuer."))
                    CodeField = "AddressIssuer.ShortCode";
                if (CodeField != "")
                {
                    SimpleCriteria = SimpleCriteria.Replace("Investor='", CodeField + "='");
                }
                // Stored even when empty. A non-empty value makes LagRapportSQL read header
                // columns from this table.
                CurrentReport.AddressCodeField = CodeField;
                // The investor group filter follows the same address table, for example
                // "AddressFund.InvestorGroup". With no address table the replace string is empty
                // and the filter is left alone.
                string GroupCodeField = CodeField.Replace("ShortCode", "InvestorGroup");
                if (GroupCodeField != "")
                {
                    SimpleCriteria = SimpleCriteria.Replace("InvestorGroup='", GroupCodeField + "='");
                }

                CodeField = "";
                if (CurrentReport.ReportBase.Fields.Contains("Instruments."))
                    CodeField = "Instruments.Symbol";
                if (CurrentReport.ReportBase.Fields.Contains("Funds."))
                    CodeField = "Funds.ShortCode";
                // Transactions in the Fund module filter on FundCode, and elsewhere on Symbol.
                // History and MirrorTrans, checked later, take precedence.
                if (CurrentReport.ReportBase.Fields.Contains("Transactions.") && CurrentReport.Module == Modules.Fund)
                    CodeField = "Transactions.FundCode";
                else if (CurrentReport.ReportBase.Fields.Contains("Transactions."))
                    CodeField = "Transactions.Symbol";
                if (CurrentReport.ReportBase.Fields.Contains("FundTransactions."))
                    CodeField = "Transactions.Symbol";
                if (CurrentReport.ReportBase.Fields.Contains("History."))
                    CodeField = "History.Symbol";
                if (CurrentReport.ReportBase.Fields.Contains("MirrorTrans."))
                    CodeField = "MirrorTrans.Symbol";
                if (CodeField != "")
                {
                    SimpleCriteria = SimpleCriteria.Replace("Symbol='", CodeField + "='");
                }

                CodeField = "";
                // For portfolio and currency, the first matching table in order wins, because
                // these are else-if chains.
                if (CurrentReport.ReportBase.Fields.Contains("Portfolio."))
                    CodeField = "Portfolio.Code";
                else if (CurrentReport.ReportBase.Fields.Contains("Transactions."))
                    CodeField = "Transactions.Portfolio";
                else if (CurrentReport.ReportBase.Fields.Contains("Instruments."))
                    CodeField = "Instruments.DefaultPortfolio";
                if (CodeField != "")
                {
                    SimpleCriteria = SimpleCriteria.Replace("Portfolio='", CodeField + "='");
                }
                CodeField = "";
                if (CurrentReport.ReportBase.Fields.Contains("Currency2."))
                    CodeField = "Currency2.Code";
                else if (CurrentReport.ReportBase.Fields.Contains("Transactions."))
                    CodeField = "Transactions.CurrencyTrade";
                else if (CurrentReport.ReportBase.Fields.Contains("Instruments."))
                    CodeField = "Instruments.CurrencyCode";
                if (CodeField != "")
                {
                    SimpleCriteria = SimpleCriteria.Replace("Currency='", CodeField + "='");
                }
            }
        }

        /// <summary>
        /// Builds a report object from the given data table plus the report name and header table
        /// of the repository passed in, which need not be this one.
        /// </summary>
        public Reporting.ObjectModelCore.Report GetRDLReport(DataTable dt, ReportRepository repRep)
        {
            return new Reporting.ObjectModelCore.Report(repRep.CurrentReport.ReportName, dt, repRep.ReportHeaderTable);
        }
        /// <summary>
        /// Writes CurrentReport to ReportSetup and ReportLayout, keyed by ReportName, ReportSet,
        /// Module and Language. Any database error message is logged after each write. It returns
        /// true only when the two returned counts add up to at least 2. For example, 1 and 0 gives
        /// false even though the setup row was written.
        /// </summary>
        public bool SaveCurrentReport()
        {
            List<string> jk = new List<string>();
            jk.Add("ReportName");
            jk.Add("ReportSet");
            jk.Add("Module");
            jk.Add("Language");
            int c = DatabaseHandler.Databases.ServiceBase.UpdateClassObjectToDatabase<ReportClass>(CurrentReport,jk, "ReportSetup", true);
            if (DatabaseHandler.Databases.ServiceBase.ErrorMessage != "")
                StaticLog.Log(DatabaseHandler.Databases.ServiceBase.ErrorMessage, Logger.LogLevel.Error, "SaveCurrentReport");
            int d = DatabaseHandler.Databases.ServiceBase.UpdateClassObjectToDatabase<ReportClass>(CurrentReport, jk, "ReportLayout", true);
            if (DatabaseHandler.Databases.ServiceBase.ErrorMessage != "")
                StaticLog.Log(DatabaseHandler.Databases.ServiceBase.ErrorMessage, Logger.LogLevel.Error, "SaveCurrentReport");
            if (c + d < 2)
                return false;
            return true; 
        }

        /// <summary>
        /// Exposes the connection string of the report connection.
        /// </summary>
        public string GetConnectionString()
        {
            return ReportConnection.Connection.ConnectionString;
        }
    }
}
