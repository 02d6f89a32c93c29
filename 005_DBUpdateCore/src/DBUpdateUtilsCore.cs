/*
 * Describes database objects to bring up to date (indexes, tables, views, scalar functions, stored
 * procedures and triggers) and applies views, functions, procedures and triggers to SQL Server.
 * Each Update* class does its work while it is being constructed. It walks the given list, filters
 * it by module, connection or change date, and reports a percentage through its own
 * ProgressDelegate. For each item it asks dbo.sysobjects whether the object exists, then either
 * drops and recreates it or rewrites CREATE into ALTER, running statements one at a time and
 * appending SqlException text to ErrorLog instead of throwing. DBUpdateUtil turns eight-character
 * yyyyMMdd text into the change dates those filters compare, and SqlHelper maps .NET types or SQL
 * type names to SqlDbType.
 */
using DBConnectionCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace DBUpdateCore
{
    public enum DBFieldType
    { Text, Memo, DateTime, Boolean, Integer, Long, Identity, Float, Decimal }


    /// <summary>
    /// Bit flags, so one value can carry several index options; the mask constructor of
    /// DatabaseIndex tests each bit on its own, so Primary | Clustered (0x09) sets both Primary and
    /// Clustered.
    /// </summary>
    [System.Flags]
    public enum DBIndexAttribute
    {
        None = 0x00, Primary = 0x01, Unique = 0x02, Constraint = 0x04, Clustered = 0x08,
        IgnoreNulls = 0x10,
    }

    /// <summary>
    /// Describes one index by its field list and option switches, plus the date it was added or
    /// changed; both constructors give the same result for the same options.
    /// </summary>
    public class DatabaseIndex
    {
        /// <summary>
        /// Kept as the text given; it is not split or checked here.
        /// </summary>
        public string IndexFields;
        public bool Primary;
        public bool Unique;
        /// <summary>
        /// Raw date text, kept alongside the parsed IndexChanged value.
        /// </summary>
        public string DateAddedOrChanged;
        /// <summary>
        /// This default of 1 January 2016 is overwritten in both constructors by the parsed date,
        /// which also falls back to that day for text that is not eight characters long.
        /// </summary>
        public DateTime IndexChanged = new DateTime(2016, 1, 1);
        public bool Constraint;
        public bool Clustered;
        public bool IgnoreNulls;

        public DatabaseIndex(string indexFields, bool primary, bool unique, string dateAddedOrChanged, bool constraint,
            bool clustered, bool ignoreNulls)
        {
            IndexFields = indexFields;
            Primary = primary;
            Unique = unique;
            DateAddedOrChanged = dateAddedOrChanged;
            Constraint = constraint;
            Clustered = clustered;
            IgnoreNulls= ignoreNulls;

            // dateAddedOrChanged must not be null, since ParseTextDate reads its Length.
            IndexChanged = DBUpdateUtil.ParseTextDate(dateAddedOrChanged);
        }

        /// <summary>
        /// Works like the first constructor, but the five switches come from one DBIndexAttribute
        /// mask; a clear bit leaves its field false, so DBIndexAttribute.None gives an index with
        /// no options.
        /// </summary>
        public DatabaseIndex(string indexFields, DBIndexAttribute indexMask, string dateAddedOrChanged)
        {
            IndexFields = indexFields;
            Primary = (indexMask & DBIndexAttribute.Primary) != 0;
            Unique = (indexMask & DBIndexAttribute.Unique) != 0;
            Constraint = (indexMask & DBIndexAttribute.Constraint) != 0;
            Clustered = (indexMask & DBIndexAttribute.Clustered) != 0;
            IgnoreNulls = (indexMask & DBIndexAttribute.IgnoreNulls) != 0;

            DateAddedOrChanged = dateAddedOrChanged;
            IndexChanged = DBUpdateUtil.ParseTextDate(dateAddedOrChanged);
        }
    }

    /// <summary>
    /// Groups a table's fields and indices under a database and table name, together with the
    /// table's change date.
    /// </summary>
    public class DatabaseTable
    {
        public string DatabaseName;
        public string TableName;
        /// <summary>
        /// The lists passed in are stored by reference, so later changes made by the caller show up
        /// here.
        /// </summary>
        public List<DatabaseField> TableFields;
        public List<DatabaseIndex> TableIndices;
        public DateTime TableChanged;

        public DatabaseTable (string databaseName, string tableName, List<DatabaseField> tableFields, List<DatabaseIndex> tableIndices, string dateAddedOrChanged)
        {
            DatabaseName = databaseName;
            TableName = tableName;
            TableFields = tableFields;
            TableIndices = tableIndices;

            // Parsed the same way as index dates: eight characters are read as yyyyMMdd, and
            // anything else gives 1 January 2016.
            TableChanged = DBUpdateUtil.ParseTextDate(dateAddedOrChanged);
        }
    }

    /// <summary>
    /// A view definition tied to two modules; when SourceModule differs from DestinationModule,
    /// DoUpdateView points the view's FROM clause at the source module's database.
    /// </summary>
    public class DatabaseView
    {
        public string ViewName;
        /// <summary>
        /// Holds only the select body; DoUpdateView wraps it as CREATE VIEW dbo.name AS (ViewSql).
        /// </summary>
        public string ViewSql;
        public string SourceModule;
        public string DestinationModule;

        public DatabaseView(string viewName, string viewSql, string sourceModule, string destinationModule)
        {
            ViewName = viewName;
            ViewSql = viewSql;
            SourceModule = sourceModule;
            DestinationModule = destinationModule;
        }
    }
    /// <summary>
    /// Function definition that carries its own connection; UpdateFunctions passes over any
    /// function whose connection does not compare equal to the one it was given.
    /// </summary>
    public class DatabaseFunction
    {
        public DataConnector DatabaseConnection;
        public string FunctionName;
        /// <summary>
        /// Run unchanged after any existing function of the same name is dropped, so it has to be a
        /// complete statement that creates the function.
        /// </summary>
        public string FunctionSql;
        /// <summary>
        /// Compared with the repair date only after ParseTextDate has parsed it.
        /// </summary>
        public string DateAddedOrChanged;

        public DatabaseFunction(DataConnector databaseConnection, string functionName, string functionSql, string dateAddedOrChanged)
        {
            DatabaseConnection = databaseConnection;
            FunctionName = functionName;
            FunctionSql = functionSql;
            DateAddedOrChanged = dateAddedOrChanged;
        }
    }
    /// <summary>
    /// Stored procedure definition; UpdateProcedures applies no connection or date filter to it.
    /// </summary>
    public class DatabaseProcedure
    {
        public string ProcedureName;
        /// <summary>
        /// Expected to begin with CREATE PROCEDURE; when the procedure already exists,
        /// DoUpdateProcedure turns that into ALTER PROCEDURE.
        /// </summary>
        public string ProcedureSql;
        public string DateAddedOrChanged;

        public DatabaseProcedure(string procedureName, string procedureSql, string dateAddedOrChanged)
        {
            ProcedureName = procedureName;
            ProcedureSql = procedureSql;
            DateAddedOrChanged = dateAddedOrChanged;
        }
    }
    /// <summary>
    /// Trigger definition; DoUpdateTrigger uses the trigger's own DatabaseConnection for both the
    /// existence check and the statements, not a connection held by UpdateTriggers.
    /// </summary>
    public class DatabaseTrigger
    {
        public DataConnector DatabaseConnection;
        public string TriggerName;
        /// <summary>
        /// May contain {DATABASEPREFIX}, which is replaced by the connection's DatabasePrefix
        /// before the statement runs.
        /// </summary>
        public string TriggerSql;
        public DateTime TriggerChanged = new DateTime(2016, 1, 1);

        public DatabaseTrigger(DataConnector databaseConnection, string triggerName, string triggerSql, string dateAddedOrChanged)
        {
            DatabaseConnection = databaseConnection;
            TriggerName = triggerName;
            TriggerSql = triggerSql;
            // Parsed once, here; UpdateTriggers compares this value with its repair date.
            TriggerChanged = DBUpdateUtil.ParseTextDate(dateAddedOrChanged);
        }
    }


    /// <summary>
    /// All of the work runs in the constructor. OnProgress handlers attached after construction
    /// never see any progress; one handed to the constructor does.
    /// </summary>
    public class UpdateViews
    {
        /// <summary>
        /// Stays at its default when the constructor receives a null connection.
        /// </summary>
        public DataConnector DatabaseConnection;
        public List<DatabaseView> DatabaseViews;
        public bool ShowProgress;
        /// <summary>
        /// Views are applied only when their DestinationModule equals this value.
        /// </summary>
        public string UpdateModule;
        /// <summary>
        /// Collects break notes and SQL error text. It starts as null, and appending to null works
        /// because string concatenation treats null as empty.
        /// </summary>
        public string ErrorLog { get; set; }

        public UpdateViews(string module, DataConnector dbConn, List<DatabaseView> databaseViews, ProgressDelegate onProgress = null)
        {
            // Adding a null handler leaves the event unchanged, so the default argument attaches
            // nothing.
            OnProgress += onProgress;
            UpdateViewsConstructor(module, dbConn, databaseViews);
        }

        private void UpdateViewsConstructor(string module, DataConnector dbConn, List<DatabaseView> databaseViews)
        {
            int jobSize = 0;
            int jobCount = 0;

            UpdateModule = module;
            if (dbConn != null)
                DatabaseConnection = dbConn;

            jobCount++;
            // The counter starts at 1 before any view is handled, and the denominator is the whole
            // list, including views for other modules that the loop skips; with four views, the
            // first one handled reports 2 / 4 * 100 = 50.
            jobSize = (int)(jobCount / ((float)databaseViews.Count) * 100d);

            foreach (DatabaseView v in databaseViews.Where(v => v.DestinationModule == UpdateModule))
            {
                jobCount++;
                jobSize = (int)(jobCount / ((float)databaseViews.Count) * 100d);
                status = "Create View [" + v.ViewName + "].";
                // A handler that sets breakProgress only adds a note to ErrorLog; the loop still
                // goes on to update this view and the rest.
                breakProgress = UpdateProgress(jobSize, status);
                if (breakProgress)
                    ErrorLog += "Process break at " + status;

                // Each view's errors are appended in list order, so one failing view does not stop
                // the others.
                ErrorLog += DoUpdateView(v);
            }
        }

        /// <summary>
        /// Returns an empty string when every statement succeeds, and also when the connection is
        /// not SQL Server, in which case nothing runs.
        /// </summary>
        private string DoUpdateView(DatabaseView databaseView)
        {
            string Errors = "";
            List<string> monitorSql = new List<string>();
            // The name goes into the query text with single quotes doubled, so a quote in it
            // cannot end the literal; it is compared with LIKE against objects of type V.
            string testViewExists = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE xtype = 'V' AND [name] like '" + databaseView.ViewName?.Replace("'", "''") + "') " +
                 "SELECT DISTINCT 'TRUE' AS RetVal ELSE SELECT DISTINCT 'FALSE' AS RetVal";

            if (DatabaseConnection.SQLServer)
            {
                // The reader's answer decides which statements are queued; they are executed only
                // after this using block has disposed the reader.
                using (SqlDataReader myReader = DatabaseConnection.OpenDataReader(testViewExists))
                {
                    string sql = "";
                    if (myReader.Read())
                    {
                        // The IF EXISTS batch yields a single row holding TRUE or FALSE; if no row
                        // is read, nothing is queued.
                        bool viewExists = (myReader["RetVal"].ToString() == "TRUE");
                        if (viewExists)
                        {
                            // An existing view is dropped and then recreated rather than altered;
                            // the two statements run separately, each with its own error handling.
                            sql = "DROP VIEW dbo." + databaseView.ViewName;
                            monitorSql.Add(sql);
                        }
                        string parentPrefix = "";
                        string viewSql = databaseView.ViewSql;
                        if (databaseView.SourceModule != databaseView.DestinationModule)
                        {
                            // Example: prefix "Co_" and source module "Sales" give
                            // "[Co_Sales].dbo.", so " FROM Orders " becomes " FROM
                            // [Co_Sales].dbo.Orders ". Replace is case-sensitive and needs a space
                            // on each side, so only uppercase " FROM " is rewritten, and every
                            // occurrence of it is.
                            parentPrefix = "[" + DatabaseConnection.DatabasePrefix + databaseView.SourceModule + "].dbo.";
                            // This rewrites a local copy of ViewSql. The passed object keeps its
                            // original text.
                            viewSql = viewSql.Replace(" FROM ", " FROM " + parentPrefix);
                        }
                        // The name is inserted without brackets or escaping, and the body is
                        // wrapped in parentheses.
                        sql = "CREATE VIEW dbo." + databaseView.ViewName + " AS (" + viewSql + ")";
                        monitorSql.Add(sql);
                    }
                }

                // Statements run in the order queued, drop before create; a SqlException is
                // recorded and the next statement still runs, while any other exception leaves the
                // method.
                foreach (string sql in monitorSql)
                {
                    status = sql;
                    SqlCommand myCommand = new SqlCommand(sql, DatabaseConnection.Connection);
                    try
                    {
                        myCommand.ExecuteNonQuery();
                    }
                    catch (SqlException e)
                    {
                        // Each entry holds the statement, the server message, the statement again
                        // after "SQL:", and then a blank line.
                        Errors = Errors + status + Environment.NewLine + e.Message + Environment.NewLine + "SQL:" + sql + Environment.NewLine + Environment.NewLine;
                    }
                }
            }

            return Errors;
        }

        public event ProgressDelegate OnProgress;

        /// <summary>
        /// Handlers receive a percentage and a status, and must assign breakProgress, as with any
        /// out parameter.
        /// </summary>
        public delegate void ProgressDelegate(int percent, string status, out bool breakProgress);

        /// <summary>
        /// Holds the last value a handler set; with no handler attached it stays false.
        /// </summary>
        private bool breakProgress = false;
        private string status = "";
        /// <summary>
        /// Returns true when the attached handler asked to break; with no handler it returns the
        /// stored flag unchanged.
        /// </summary>
        private bool UpdateProgress(int percent, string progressStatus)
        {
            if (OnProgress != null)
                OnProgress(percent, progressStatus, out breakProgress);
            if (breakProgress) return true; else return false;
        }

    }

    /// <summary>
    /// Like UpdateViews, this does all its work in the constructor. Handlers attached afterwards
    /// see no progress; one handed to the constructor does.
    /// </summary>
    public class UpdateFunctions
    {
        /// <summary>
        /// Stays at its default when the constructor receives a null connection.
        /// </summary>
        public DataConnector DatabaseConnection;
        public List<DatabaseFunction> DatabaseFunctions;
        /// <summary>
        /// Only functions whose parsed change date is strictly later than this are recreated.
        /// </summary>
        public DateTime LastRepairDate;
        public bool ShowProgress;
        public string ErrorLog { get; set; }   // The event log generated by the system if an error occurs

        public UpdateFunctions(DataConnector dbConn, List<DatabaseFunction> DatabaseFunctions, DateTime lastRepairDate, ProgressDelegate onProgress = null)
        {
            OnProgress += onProgress;
            UpdateFunctionsConstructor(dbConn, DatabaseFunctions, lastRepairDate);
        }

        private void UpdateFunctionsConstructor(DataConnector dbConn, List<DatabaseFunction> DatabaseFunctions, DateTime lastRepairDate)
        {
            if (dbConn != null)
                DatabaseConnection = dbConn;
            int jobSize = 0;
            int jobCount = 0;
            jobCount++;
            LastRepairDate = lastRepairDate;
            // Counted as in UpdateViews: the counter starts at 1, and the denominator counts every
            // function, including those the filters skip.
            jobSize = (int)(jobCount / ((float)DatabaseFunctions.Count) * 100d);

            foreach (DatabaseFunction v in DatabaseFunctions)
            {
                // Compares the function's own connection with dbConn using ==, so a single list
                // can hold functions for other connections, which are passed over.
                if (v.DatabaseConnection == dbConn)
                {
                    // Example: with LastRepairDate of 1 March 2020, "20200301" is not later and is
                    // skipped, while "20200302" is applied.
                    if (DBUpdateUtil.ParseTextDate(v.DateAddedOrChanged) > LastRepairDate)
                    {
                        jobCount++;
                        jobSize = (int)(jobCount / ((float)DatabaseFunctions.Count) * 100d);
                        status = "Create View [" + v.FunctionName + "].";
                        // As in UpdateViews, a break request only adds a note, and the remaining
                        // functions are still processed.
                        breakProgress = UpdateProgress(jobSize, status);
                        if (breakProgress)
                            ErrorLog += "Process break at " + status;

                        ErrorLog += DoUpdateFunction(v);
                    }
                }
            }
        }

        public event ProgressDelegate OnProgress;
        public delegate void ProgressDelegate(int percent, string status, out bool breakProgress);

        private bool breakProgress = false;
        private string status = "";
        private bool UpdateProgress(int percent, string progressStatus)
        {
            if (OnProgress != null)
                OnProgress(percent, progressStatus, out breakProgress);
            if (breakProgress) return true; else return false;
        }

        /// <summary>
        /// Works like DoUpdateView but runs FunctionSql unchanged after a drop; returns "" when the
        /// connection is not SQL Server.
        /// </summary>
        private string DoUpdateFunction(DatabaseFunction databaseFunction)
        {
            string Errors = "";
            List<string> monitorSql = new List<string>();

            // Matches objects of type FN by exact name, with single quotes in the name doubled.
            string testFunctionExists = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE (xtype = 'FN' OR xtype = 'XXXXXX') AND [name]='" +
                 databaseFunction.FunctionName?.Replace("'", "''") + "') SELECT DISTINCT 'TRUE' AS RetVal ELSE SELECT DISTINCT 'FALSE' AS RetVal";

            if (this.DatabaseConnection.SQLServer)
            {
                using (SqlDataReader myReader = DatabaseConnection.OpenDataReader(testFunctionExists))
                {
                    string sql = "";
                    if (myReader.Read())
                    {
                        bool functionExists = (myReader["RetVal"].ToString() == "TRUE");
                        if (functionExists)
                        {
                            // The name goes into DROP FUNCTION as given, without schema or
                            // brackets.
                            sql = "DROP FUNCTION " + databaseFunction.FunctionName;
                            monitorSql.Add(sql);
                        }
                        // FunctionSql is queued whether or not a drop was queued, so a new
                        // function is created and an existing one is replaced.
                        sql = databaseFunction.FunctionSql;
                        monitorSql.Add(sql);
                    }
                }
                // Drop and create run separately; a failed drop is logged and the create still
                // runs.
                foreach (string sql in monitorSql)
                {
                    status = sql;
                    SqlCommand myCommand = new SqlCommand(sql, DatabaseConnection.Connection);
                    try
                    {
                        myCommand.ExecuteNonQuery();
                    }
                    catch (SqlException e)
                    {
                        Errors = Errors + status + Environment.NewLine + e.Message + Environment.NewLine + "SQL:" + sql + Environment.NewLine + Environment.NewLine;
                    }
                }
            }

            return Errors;
        }
    }


    /// <summary>
    /// Applies every procedure in the list on one connection, creating new procedures and altering
    /// existing ones in place.
    /// </summary>
    public class UpdateProcedures
    {
        public DataConnector DatabaseConnection;
        public List<DatabaseProcedure> DatabaseProcedures;
        public bool ShowProgress;
        /// <summary>
        /// Starts as an empty string, while the logs of the other Update* classes start as null.
        /// </summary>
        public string ErrorLog = "";

        public UpdateProcedures (DataConnector dbConn, List<DatabaseProcedure> DatabaseProcedures, ProgressDelegate onProgress = null)
        {
            OnProgress += onProgress;
            UpdateProceduresConstructor(dbConn, DatabaseProcedures);
        }

        private void UpdateProceduresConstructor(DataConnector dbConn, List<DatabaseProcedure> DatabaseProcedures)
        {
            if (dbConn != null)
                DatabaseConnection = dbConn;
            int jobSize = 0;
            int jobCount = 0;
            jobCount++;
            jobSize = (int)(jobCount / ((float)DatabaseProcedures.Count) * 100d);

            // There is no filter here: each procedure in the list is checked and run on every
            // construction.
            foreach (DatabaseProcedure v in DatabaseProcedures)
            {
                jobCount++;
                jobSize = (int)(jobCount / ((float)DatabaseProcedures.Count) * 100d);
                status = "Create View [" + v.ProcedureName + "].";
                breakProgress = UpdateProgress(jobSize, status);
                if (breakProgress)
                    ErrorLog += "Process break at " + status;

                ErrorLog += DoUpdateProcedure(v);
            }
        }

        public event ProgressDelegate OnProgress;
        public delegate void ProgressDelegate(
            int percent, string status, out bool breakProgress);

        private bool breakProgress = false;
        private string status = "";
        private bool UpdateProgress(int percent, string progressStatus)
        {
            if (OnProgress != null)
                OnProgress(percent, progressStatus, out breakProgress);
            if (breakProgress) return true; else return false;
        }

        /// <summary>
        /// Returns the collected SqlException text, or "" when the connection is not SQL Server.
        /// </summary>
        private string DoUpdateProcedure(DatabaseProcedure databaseProcedure)
        {
            string Errors = "";
            List<string> monitorSql = new List<string>();

            // Matches stored procedures (type P) by exact name, with single quotes in the name
            // doubled.
            string testFunctionExists = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE (xtype = 'P') AND [name]='" +
                 databaseProcedure.ProcedureName?.Replace("'", "''") + "') SELECT DISTINCT 'TRUE' AS RetVal ELSE SELECT DISTINCT 'FALSE' AS RetVal";

            if (this.DatabaseConnection.SQLServer)
            {
                using (SqlDataReader myReader = DatabaseConnection.OpenDataReader(testFunctionExists))
                {
                    string sql = "";
                    if (myReader.Read())
                    {
                        bool functionExists = (myReader["RetVal"].ToString() == "TRUE");
                        // A new procedure runs its text exactly as written.
                        sql = databaseProcedure.ProcedureSql;
                        if (functionExists)
                        {
                            // Double spaces are collapsed first, so "CREATE  PROCEDURE" with two
                            // spaces becomes "CREATE PROCEDURE" and then "ALTER PROCEDURE".
                            // Replace is case-sensitive, so lowercase "create procedure" is left
                            // as it is.
                            sql = databaseProcedure.ProcedureSql.Replace("  ", " ")
                                .Replace("CREATE PROCEDURE", "ALTER PROCEDURE");
                        }
                        monitorSql.Add(sql);
                    }
                }
                // Usually a single statement; a SqlException is logged rather than thrown.
                foreach (string sql in monitorSql)
                {
                    status = sql;
                    SqlCommand myCommand = new SqlCommand(sql, DatabaseConnection.Connection);
                    try
                    {
                        myCommand.ExecuteNonQuery();
                    }
                    catch (SqlException e)
                    {
                        Errors = Errors + status + Environment.NewLine + e.Message + Environment.NewLine + "SQL:" + sql + Environment.NewLine + Environment.NewLine;
                    }
                }
            }

            return Errors;
        }
    }

    /// <summary>
    /// Holds no connection of its own, since each trigger carries one, and the whole loop sits
    /// directly in the constructor.
    /// </summary>
    public class UpdateTriggers
    {
        public List<DatabaseTrigger> DatabaseTriggers;
        public bool ShowProgress;
        /// <summary>
        /// Triggers whose TriggerChanged is not later than this are skipped.
        /// </summary>
        public DateTime LastRepairDate;
        public string ErrorLog { get; set; }   // The event log generated by the system if an error occurs

        public UpdateTriggers(DataConnector dbConn, List<DatabaseTrigger> DatabaseTriggers, DateTime lastRepairDate, ProgressDelegate onProgress = null)
        {
            OnProgress += onProgress;
            int jobSize = 0;
            int jobCount = 0;

            LastRepairDate = lastRepairDate;
            jobCount++;
            // Counted as in the other updaters: the counter starts at 1, and the denominator
            // counts every trigger in the list.
            jobSize = (int)(jobCount / ((float)DatabaseTriggers.Count) * 100d);

            foreach (DatabaseTrigger v in DatabaseTriggers)
            {
                // Only triggers whose own connection compares equal to dbConn are handled, so one
                // list can hold triggers for several databases.
                if (v.DatabaseConnection == dbConn)
                {
                    // TriggerChanged was parsed when the trigger was built, so this compares two
                    // DateTime values and does no parsing here.
                    if (v.TriggerChanged > LastRepairDate)
                    {
                        jobCount++;
                        jobSize = (int)(jobCount / ((float)DatabaseTriggers.Count) * 100d);
                        status = "Create Trigger [" + v.TriggerName + "].";
                        breakProgress = UpdateProgress(jobSize, status);
                        // A break request only adds a note; the remaining triggers are still
                        // processed.
                        if (breakProgress)
                            ErrorLog += "Process break at " + status;

                        ErrorLog += DoUpdateTrigger(v);
                    }
                }
            }
        }
        public event ProgressDelegate OnProgress;
        public delegate void ProgressDelegate(
            int percent, string status, out bool breakProgress);

        private bool breakProgress = false;
        private string status = "";
        private bool UpdateProgress(int percent, string progressStatus)
        {
            if (OnProgress != null)
                OnProgress(percent, progressStatus, out breakProgress);
            if (breakProgress) return true; else return false;
        }

        /// <summary>
        /// Uses the trigger's own connection throughout; returns "" when that connection is not SQL
        /// Server.
        /// </summary>
        private string DoUpdateTrigger(DatabaseTrigger databaseTrigger)
        {
            string Errors = "";
            List<string> monitorSql = new List<string>();

            // Matches objects of type TR by exact name, with single quotes doubled as in the other
            // checks.
            string testTriggerExists = "IF EXISTS (SELECT * FROM dbo.sysobjects WHERE (xtype = 'TR' OR xtype = 'XXXXXX') AND [name]='" +
                 databaseTrigger.TriggerName?.Replace("'", "''") + "') SELECT DISTINCT 'TRUE' AS RetVal ELSE SELECT DISTINCT 'FALSE' AS RetVal";

            if (databaseTrigger.DatabaseConnection.SQLServer)
            {
                using (SqlDataReader myReader = databaseTrigger.DatabaseConnection.OpenDataReader(testTriggerExists))
                {
                    string sql = "";
                    if (myReader.Read())
                    {
                        bool triggerExists = (myReader["RetVal"].ToString() == "TRUE");
                        sql = databaseTrigger.TriggerSql;
                        if (triggerExists)
                            sql = databaseTrigger.TriggerSql.Replace("CREATE TRIGGER", "ALTER TRIGGER");
                        // Runs after the ALTER rewrite, so the placeholder is filled in for both
                        // new and existing triggers; prefix "Co_" turns "[{DATABASEPREFIX}Sales]"
                        // into "[Co_Sales]".
                        sql = sql.Replace("{DATABASEPREFIX}", databaseTrigger.DatabaseConnection.DatabasePrefix);
                        monitorSql.Add(sql);
                    }
                }
                foreach (string sql in monitorSql)
                {
                    if (databaseTrigger.DatabaseConnection.SQLServer)
                    {
                        SqlCommand myCommand = new SqlCommand(sql, databaseTrigger.DatabaseConnection.Connection);
                        try
                        {
                            myCommand.ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            // Here status still holds the "Create Trigger [...]." text set in the
                            // constructor, so each entry starts with that line instead of the
                            // statement.
                            Errors = Errors + status + Environment.NewLine + e.Message + Environment.NewLine + "SQL:" + sql + Environment.NewLine + Environment.NewLine;
                        }
                    }
                }
            }

            return Errors;
        }
    }

    /// <summary>
    /// Shared date parsing for the change dates of indexes, tables, functions and triggers.
    /// </summary>
    public static class DBUpdateUtil
    {
        /// <summary>
        /// Reads eight characters as yyyyMMdd and replaces each part that fails to parse or is out
        /// of range with a default; any other length gives 1 January 2016. The input must not be
        /// null.
        /// </summary>
        public static DateTime ParseTextDate(string dateAddedOrChanged)
        {
            DateTime returnDate;

            // Examples: "20230415" gives 15 April 2023, and "2005xx01" gives year 2016 (2005 is
            // below 2010) and month 1 ("xx" does not parse), so 1 January 2016.
            if (dateAddedOrChanged.Length == 8)
            {
                bool result;
                int yy = 2016;
                int mm = 1;
                int dd = 1;
                // TryParse sets yy to 0 when it fails, so the initial defaults are lost and the
                // checks that follow put them back.
                result = int.TryParse(dateAddedOrChanged.Substring(0, 4), out yy);
                if (!result || yy < 2010)
                    yy = 2016;
                result = int.TryParse(dateAddedOrChanged.Substring(4, 2), out mm);
                // Month and day are checked only against 12 and 31; values that still form no
                // calendar date, such as month 00 or "20230231", make the DateTime constructor
                // below throw ArgumentOutOfRangeException.
                if (!result || mm > 12)
                    mm = 1;
                result = int.TryParse(dateAddedOrChanged.Substring(6, 2), out dd);
                if (!result || dd > 31)
                    dd = 1;
                returnDate = new DateTime(yy, mm, dd);
            }
            else
                returnDate = new DateTime(2016, 1, 1);
            return returnDate;
        }
    }

    /// <summary>
    /// Maps .NET types and SQL Server type names to SqlDbType through two tables filled once; input
    /// that is not in a table throws ArgumentException.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// The static constructor runs once before the class is first used, so both maps are
        /// complete before any lookup.
        /// </summary>
        static SqlHelper() {
            typeMap = new System.Collections.Generic.Dictionary<System.Type, System.Data.SqlDbType>();
            // string and char[] both map to NVarChar.
            typeMap[typeof(string)] = System.Data.SqlDbType.NVarChar;
            typeMap[typeof(char[])] = System.Data.SqlDbType.NVarChar;
            typeMap[typeof(byte)] = System.Data.SqlDbType.TinyInt;
            typeMap[typeof(short)] = System.Data.SqlDbType.SmallInt;
            typeMap[typeof(int)] = System.Data.SqlDbType.Int;
            typeMap[typeof(long)] = System.Data.SqlDbType.BigInt;
            typeMap[typeof(byte[])] = System.Data.SqlDbType.Image;
            typeMap[typeof(bool)] = System.Data.SqlDbType.Bit;
            // DateTime maps to DateTime2, not DateTime.
            typeMap[typeof(System.DateTime)] = System.Data.SqlDbType.DateTime2;
            typeMap[typeof(System.DateTimeOffset)] = System.Data.SqlDbType.DateTimeOffset;
            // The decimal type maps to Money, while the name "decimal" maps to Decimal in the
            // string table.
            typeMap[typeof(decimal)] = System.Data.SqlDbType.Money;
            // float maps to Real and double to Float, because SQL Server's float is double
            // precision.
            typeMap[typeof(float)] = System.Data.SqlDbType.Real;
            typeMap[typeof(double)] = System.Data.SqlDbType.Float;
            typeMap[typeof(System.TimeSpan)] = System.Data.SqlDbType.Time;

            typeStringMap = new System.Collections.Generic.Dictionary<string, System.Data.SqlDbType>();
            // Keys are lowercase because GetDbStringType lowercases its argument before the
            // lookup.
            typeStringMap["nvarchar"] = System.Data.SqlDbType.NVarChar;
            typeStringMap["varchar"] = System.Data.SqlDbType.VarChar;
            typeStringMap["char"] = System.Data.SqlDbType.Char;
            typeStringMap["ntext"] = System.Data.SqlDbType.NText;
            typeStringMap["text"] = System.Data.SqlDbType.Text;

            typeStringMap["tinyint"] = System.Data.SqlDbType.TinyInt;
            typeStringMap["smallint"] = System.Data.SqlDbType.SmallInt;
            typeStringMap["int"] = System.Data.SqlDbType.Int;
            typeStringMap["bigint"] = System.Data.SqlDbType.BigInt;
            typeStringMap["image"] = System.Data.SqlDbType.Image;
            typeStringMap["bit"] = System.Data.SqlDbType.Bit;
            typeStringMap["datetime"] = System.Data.SqlDbType.DateTime;
            typeStringMap["datetime2"] = System.Data.SqlDbType.DateTime2;
            typeStringMap["datetimeoffset"] = System.Data.SqlDbType.DateTimeOffset;
            typeStringMap["money"] = System.Data.SqlDbType.Money;
            typeStringMap["real"] = System.Data.SqlDbType.Real;
            typeStringMap["float"] = System.Data.SqlDbType.Float;
            typeStringMap["decimal"] = System.Data.SqlDbType.Decimal;
            typeStringMap["time"] = System.Data.SqlDbType.Time;
            // numeric shares Decimal with decimal.
            typeStringMap["numeric"] = System.Data.SqlDbType.Decimal;
        }
        private static System.Collections.Generic.Dictionary<System.Type, System.Data.SqlDbType> typeMap;
        private static System.Collections.Generic.Dictionary<string, System.Data.SqlDbType> typeStringMap;
        // Methods
        public static System.Data.SqlDbType GetDbType(System.Type giveType)
        {
            // Nullable<T> is unwrapped first, so int? maps to Int just as int does.
            System.Type nonNullable = System.Nullable.GetUnderlyingType(giveType);
            if (nonNullable != null)
            {
                giveType = nonNullable;
            }
            // Types not in the map, such as Guid, throw ArgumentException naming the type.
            if (typeMap.ContainsKey(giveType))
            {
                return typeMap[giveType];
            }
            throw new System.ArgumentException(giveType.FullName + " is not a supported .NET class");
        }
        /// <summary>
        /// Lookup is case-insensitive through ToLower, so "NVarChar" and "nvarchar" both give
        /// NVarChar; a null name throws NullReferenceException from ToLower.
        /// </summary>
        public static System.Data.SqlDbType GetDbStringType(string giveType)
        {
            if (typeStringMap.ContainsKey(giveType.ToLower()))
            {
                return typeStringMap[giveType.ToLower()];
            }
            throw new System.ArgumentException(giveType + " is not a supported .NET class");
        }

        /// <summary>
        /// Generic form of the Type overload, so GetDbType&lt;long?&gt;() returns BigInt.
        /// </summary>
        public static System.Data.SqlDbType GetDbType<T>()
        {
            return GetDbType(typeof(T));
        }
    }
}
