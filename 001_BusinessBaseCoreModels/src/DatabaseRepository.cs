/*
 * Routes database work to one of several connections chosen by module name and builds its SQL by
 * joining strings. Many members first call GetConnectionForModule and then do one of three things:
 * read column metadata from a one-row query, read distinct values into lists or dictionaries for
 * lookups, or read a single scalar. CreateTable and DropTable take a connection directly and
 * report failures through the shared static ErrorMsg instead of throwing. RunUpdate passes table,
 * view, function, procedure and trigger definitions to the update classes for each connection and
 * joins their error logs. RunDatabaseScript recomputes the AssetClass column of Instruments on the
 * Total database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using static CommonUtilsCore.GlobalLog;
using DataAccessLibrary;
using DBUpdateCore;
using DBConnectionCore;
using Microsoft.Data.SqlClient;
using CommonUtilsCore;
using static DBUpdateCore.UpdateTables;

namespace BusinessBaseCore.Models
{
    public static class DatabaseRepository
    {            
        /// <summary>
        /// Resolves the module's connector and lets it list the columns of tableName.
        /// </summary>
        public static List<string>GetDatabaseFieldNames(string module, string tableName)
        {
            DataConnector conn = GetConnectionForModule(module);
            return conn.GetDatabaseFieldNames(tableName);
        }

        /// <summary>
        /// Matching uses string ==, so it is exact and case-sensitive. Any name that matches none
        /// of the four modules, null included, gets ServiceBase.
        /// </summary>
        public static DataConnector GetConnectionForModule(string module)
        {
            DataConnector conn= DatabaseDefinitionCore.DatabaseHandler.Databases.ServiceBase; // default value
            if (module == Modules.Total)
                conn = DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase;
            if (module == Modules.Ledger)
                conn = DatabaseDefinitionCore.DatabaseHandler.Databases.LedgerBase;
            if (module == Modules.History)
                conn = DatabaseDefinitionCore.DatabaseHandler.Databases.HistoryBase;
            if (module == Modules.Fund)
                conn = DatabaseDefinitionCore.DatabaseHandler.Databases.FundBase;
            return conn;
        }

        /// <summary>
        /// Column names come from the result schema of a one-row query, so mainTable can be any
        /// table or view name the connection accepts.
        /// </summary>
        public static List<string> GetDatabaseFieldList(string module, string mainTable, bool onlyDateFields = false)
        {
            List<string> fields = new List<string>();
            DataConnector currConn = DatabaseRepository.GetConnectionForModule(module);
            string sql = "SELECT TOP 1 * FROM " + mainTable;
            DataTable queryTable = currConn.OpenDataTable(sql);
            foreach (DataColumn column in queryTable.Columns)
            {
                // When onlyDateFields is false every column passes. When it is true only columns
                // whose .NET type is DateTime are kept.
                if (column.DataType == typeof(DateTime) || !onlyDateFields)
                    fields.Add(column.ColumnName);
            }
            // Sorted with the default string comparer, so callers get an alphabetical list.
            fields.Sort();
            return fields;
        }

        /// <summary>
        /// Overload that turns a module name into its connector and hands off to the
        /// connector-based version.
        /// </summary>
        public static Dictionary<string, Type> GetDatabaseFieldDictionary(string module, string mainTable, bool onlyDateFields = false)
        {
            DataConnector currConn = GetConnectionForModule(module);
            return GetDatabaseFieldDictionary(currConn, mainTable, onlyDateFields);
        }

        /// <summary>
        /// Same one-row schema read as GetDatabaseFieldList, but keeps each column's .NET type
        /// keyed by column name, for example "TradeDate" mapped to DateTime.
        /// </summary>
        public static Dictionary<string, Type> GetDatabaseFieldDictionary(DataConnector currConn, string mainTable, bool onlyDateFields)
        {
            Dictionary<string, Type> fields = new Dictionary<string, Type>();
            string sql = "SELECT TOP 1 * FROM " + mainTable;
            DataTable queryTable = currConn.OpenDataTable(sql);
            foreach (DataColumn column in queryTable.Columns)
            {
                if (column.DataType == typeof(DateTime) || !onlyDateFields)
                    fields.Add(column.ColumnName, column.DataType);
            }
            fields.Keys.ToList().Sort();
            return fields;
        }

        /// <summary>
        /// Reads table names through DBInfo on the module's raw connection. When includeViews is
        /// true, view names are appended and the combined list is sorted, so tables and views end
        /// up mixed alphabetically.
        /// </summary>
        public static List<string> GetDatabaseTableList(string module, bool includeViews = false)
        {
            DBInfo dbInfo = new DBInfo();
            DataConnector conn = GetConnectionForModule(module);
            List<DBInfo.TableInfo> tables = dbInfo.GetTables(conn.Connection);
            List<string> tableNames = new List<string>();
            tableNames = tables.Select(ti => ti.Name).ToList();

            if (includeViews)
            {
                List<DBInfo.ViewInfo> views = dbInfo.GetViews(conn.Connection);
                tableNames = tableNames.Concat(views.Select(ti => ti.Name)).ToList();
            }

            tableNames.Sort();
            return tableNames;
        }

        /// <summary>
        /// Wraps the single view definition in a one-item list and gives it to UpdateViews for the
        /// destination module's connection. No method is called on the UpdateViews object after it
        /// is built, which matches how RunUpdate uses it.
        /// </summary>
        public static string CreateView(string viewName, string viewSQL, string sourceModule, string destinationModule)
        {
            try
            {
                System.Collections.Generic.List<DatabaseView> views = new List<DatabaseView>();
                DatabaseView newview = new DatabaseView(viewName, viewSQL, sourceModule, destinationModule);
                views.Add(newview);
                DataConnector conn = DatabaseRepository.GetConnectionForModule(destinationModule);
                DBUpdateCore.UpdateViews updateViews = new UpdateViews(destinationModule, conn, views);
            }
            catch (Exception ex)
            {
                // The caller gets the exception text; an empty string means the view step raised
                // nothing.
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Builds a CREATE TABLE statement from the DataTable's columns and runs it on the given
        /// connection. It returns the Execute result, or 0 after a failure, with the failure text
        /// left in ErrorMsg.
        /// </summary>
        public static int CreateTable(DataConnector tableConnection, string tableName, DataTable table)
        {
            string sql = @"CREATE TABLE " + tableName + "(";
            // Clearing ErrorMsg first keeps a message from an earlier call from being read as this
            // call's failure.
            ErrorMsg = "";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                sql += '[' + table.Columns[i].ColumnName + "] ";
                // Matching is on the full type name, such as "System.Int32", so only these exact
                // CLR types get a numeric or date column type.
                string columnType = table.Columns[i].DataType.ToString();
                switch (columnType)
                {
                    case "System.Int32":
                        sql += " int ";
                        break;
                    case "System.Int64":
                        sql += " bigint ";
                        break;
                    case "System.Int16":
                        // smallint and tinyint carry no trailing space, but the next piece added
                        // always begins with a space or a comma, so the SQL stays well formed.
                        sql += " smallint";
                        break;
                    case "System.Byte":
                        sql += " tinyint";
                        break;
                    case "System.Decimal":
                        sql += " decimal(20,8) ";
                        break;
                    case "System.DateTime":
                        sql += " datetime ";
                        break;
                    case "System.String":
                    // Strings and every unlisted type, such as Boolean or Double, become nvarchar.
                    // MaxLength -1 means no length was set and gives nvarchar(max), while
                    // MaxLength 50 gives nvarchar(50).
                    default:
                        sql += string.Format(" nvarchar({0}) ", table.Columns[i].MaxLength == -1 ? "max" : table.Columns[i].MaxLength.ToString());
                        break;
                }

                // Seed and step are copied as they are, so seed 1 and step 1 give IDENTITY(1,1).
                if (table.Columns[i].AutoIncrement)
                    sql += " IDENTITY(" + table.Columns[i].AutoIncrementSeed.ToString() + "," + table.Columns[i].AutoIncrementStep.ToString() + ") ";
                if (!table.Columns[i].AllowDBNull)
                    sql += " NOT NULL ";
                sql += ",";
            }

            // Removes the comma left after the last column. With zero columns the text ends in "("
            // and nothing is removed.
            if (sql.Substring(sql.Length - 1, 1) == ",")
                sql = sql.Substring(0, sql.Length - 1);

            sql += ")";

            int count;
            try
            {
                // Any exception from Execute is caught below, so the caller sees 0 and reads
                // ErrorMsg instead of handling an exception.
                count = tableConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                count = 0;
            }

            return count;
        }

        /// <summary>
        /// Runs DROP TABLE for tableName and returns the Execute result. On an exception it returns
        /// 0 and puts the message in ErrorMsg.
        /// </summary>
        public static int DropTable(DataConnector tableConnection, string tableName)
        {
            string sql = @"DROP TABLE " + tableName;

            try
            {
                return tableConnection.Execute(sql);
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return 0;
            }
        }

        /// <summary>
        /// Finds the first word after "FROM " by position. For "SELECT a FROM Trades t WHERE x",
        /// "FROM " sits at 9, the space after it at 13, so start is 14 and the next space is at 20,
        /// which gives "Trades". Parentheses are removed first so that "FROM (Trades)" also yields
        /// "Trades".
        /// </summary>
        public static string GetMainTable(string sql)
        {
            sql = sql.Replace("(", "");
            sql = sql.Replace(")", "");
            // Trimming leading blanks matters when no FROM is found, because the search then
            // starts at position 0 and must not stop on a leading space.
            sql = sql.TrimStart();
            // Find position of "FROM "
            int fromPos = sql.ToUpper().IndexOf("FROM ");
            // Without FROM the result is the word after the first space. Text with no space at
            // all, such as "Trades", is returned whole, because start becomes 0 and end becomes
            // the length.
            if (fromPos < 0)
                fromPos = 0;
            int start = sql.IndexOf(" ", fromPos) + 1;
            int end = sql.IndexOf(" ", start);
            if (end < 0)
                end = sql.Length;
            string table = "";
            // An empty result is returned when no characters lie between start and end, for
            // example when two spaces follow FROM.
            if (end > start)
                table = sql.Substring(start, end - start);
            return table;
        }

        /// <summary>
        /// For each connector whose Connection is set, applies the definitions in a fixed order:
        /// tables, views, functions, procedures, triggers. A null list skips its step, and the
        /// error logs of every step on every connection are joined into one string.
        /// </summary>
        public static string RunUpdate(List<DataConnector> connectionList, 
            List<DatabaseTable> databaseTables, 
            List<DatabaseView> databaseViews, 
            List<DatabaseFunction> databaseFunctions, 
            List<DatabaseProcedure> databaseProcedures, 
            List<DatabaseTrigger> databaseTriggers,
            DateTime lastRepairUpdate,
            ProgressDelegate? onProgress)
        {
            string strError = "";
            foreach (DataConnector currConn in connectionList)
            {
                if (currConn.Connection != null)
                {
                    string database = (currConn.Connection.Database);
                    if (database.IndexOf(" ") > 0)
                        database = database.Substring(database.IndexOf(" ") + 1); // databasename without server
                    if (databaseTables!=null)
                    {
                        DBUpdateCore.UpdateTables tableUpdate = new UpdateTables(database, currConn, databaseTables, true);
                        // One callback serves all five updaters: each wraps the same onProgress
                        // target in its own delegate type.
                        if (onProgress != null)
                            tableUpdate.OnProgress += new UpdateTables.ProgressDelegate(onProgress);
                        // Only the table updater needs an explicit run call with lastRepairUpdate.
                        // The others get their inputs and progress delegate in the constructor and
                        // their ErrorLog is read straight after.
                        tableUpdate.DoUpdateTables(lastRepairUpdate);
                        strError += tableUpdate.ErrorLog;
                    }

                    if (databaseViews != null)
                    {
                        DBUpdateCore.UpdateViews viewsUpdate = new UpdateViews(database, currConn, databaseViews,
                            onProgress == null ? null : new UpdateViews.ProgressDelegate(onProgress));
                        strError += viewsUpdate.ErrorLog;
                    }

                    if (databaseFunctions != null)
                    {
                        DBUpdateCore.UpdateFunctions functionsUpdate = new UpdateFunctions(currConn, databaseFunctions, lastRepairUpdate,
                            onProgress == null ? null : new UpdateFunctions.ProgressDelegate(onProgress));
                        strError += functionsUpdate.ErrorLog;
                    }

                    if (databaseProcedures != null)
                    {
                        DBUpdateCore.UpdateProcedures proceduresUpdate = new UpdateProcedures(currConn, databaseProcedures,
                            onProgress == null ? null : new UpdateProcedures.ProgressDelegate(onProgress));
                        strError += proceduresUpdate.ErrorLog;
                    }
                    if (databaseTriggers != null)
                    {
                        DBUpdateCore.UpdateTriggers triggersUpdate = new UpdateTriggers(currConn, databaseTriggers, lastRepairUpdate,
                            onProgress == null ? null : new UpdateTriggers.ProgressDelegate(onProgress));
                        strError += triggersUpdate.ErrorLog;
                    }
                }
            }
            return strError;
        }

        /// <summary>
        /// Sets AssetClass on every Instruments row from its Module and Sector using one CASE
        /// expression. CASE takes the first WHEN that matches, so order matters. Module 'Stocks'
        /// with Sector 'Global Fund' fails the first WHEN, because NOT LIKE '%Fund%' is false and
        /// the sector is neither null nor empty, and then matches the second, giving 'Funds'.
        /// 'Money' with any sector other than 'Cash' or 'Loan' falls through to 'Other Assets'.
        /// </summary>
        public static string RunDatabaseScript()
        {
            string strError = "";
            string sql = "";
            try
            {
                // Must update columns for new persistent model
                sql = "UPDATE Instruments SET AssetClass=(CASE ";
                sql += "WHEN (Module IS NULL OR Module='' OR Module='Stocks') AND (Sector IS NULL OR Sector='' OR NOT Sector Like '%Fund%' AND NOT Sector Like '%Fond%' AND NOT Sector Like '%Estate%' AND NOT Sector Like '%Eiendom%' AND NOT Sector Like 'Art' AND NOT Sector Like 'Kunst%') THEN 'Equities' ";
                sql += "WHEN (Module IS NULL OR Module='' OR Module='Stocks') AND (Sector Like '%Fund%' OR Sector Like '%Fond%') THEN 'Funds' ";
                sql += "WHEN (Module IS NULL OR Module='' OR Module='Stocks') AND (Sector Like '%Estate%' OR Sector Like '%Eiendom%') THEN 'Properties' ";
                sql += "WHEN (Module IS NULL OR Module='' OR Module='Stocks') AND (Sector Like 'Art' OR Sector Like 'Kunst%') THEN 'Collectables' ";
                sql += "WHEN Module='Bonds' THEN 'Fixed Income' ";
                sql += "WHEN Module='Money' AND Sector='Cash' Then 'Cash' ";
                sql += "WHEN Module='Money' AND Sector='Loan' Then 'Debt' ";
                sql += "WHEN Module='Derivat' Then 'Derivatives' ";
                sql += "WHEN Module='Forex' Then 'Forex' ";
                sql += "WHEN Module='Fund' Then 'Funds' ";
                sql += "ELSE 'Other Assets' END)";
                DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.Execute(sql);
                // Errors are found through the connector's ErrorMessage property, not by an
                // exception. Both paths return text, and an empty string means success.
                if (DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.ErrorMessage != "")
                    strError += "Error executing database script " + sql + Environment.NewLine + DatabaseDefinitionCore.DatabaseHandler.Databases.TotalBase.ErrorMessage;
                return (strError);
            }
            catch (Exception ex)
            {
                return strError += Environment.NewLine + ex.Message + ", Source : " + ex.Source;
            }
        }

        /// <summary>
        /// Runs sSql on the module's connection and returns returnField from each row converted to
        /// T. It returns an empty list when the query gives no table or no rows.
        /// </summary>
        public static List<T> GetFieldValueList<T>(string module, string sSql, string returnField, string extraField)
        {
            DataConnector currConn = GetConnectionForModule(module);
            var ret = new List<T>();
            DataTable queryTable = currConn.OpenDataTable(sSql);
            if (queryTable == null || queryTable.Rows.Count == 0)
                return ret;
            if (extraField == null)
                extraField = "";

            // When extraField is a subquery expression, the result column name is taken from its
            // last word. For "(SELECT Name FROM X) AS Label" that word is "Label". This check
            // reads Columns[1], so the result must have at least two columns.
            if (extraField.ToUpper().Contains("SELECT ") && extraField.ToUpper().Contains(" FROM "))
            {
                if (queryTable.Columns[1].ColumnName == "Column1")     // Check if result column name is "Column1"
                    extraField = "Column1";                            // not sure why Column1 instead of display field name ???
                else if (extraField.LastIndexOf(" ") > 0)
                    extraField = extraField.Substring(extraField.LastIndexOf(" ") + 1);
            }
            else if (extraField.Contains("."))
                extraField = extraField.Substring(extraField.IndexOf(".") + 1);
            foreach (DataRow dataRow in queryTable.Rows)
            {
                string extraVal = "";
                if (extraField != "")
                    extraVal = " : " + dataRow[extraField].ToString();
                var returnValue = dataRow[returnField];
                // A database null read as a string becomes "" instead of null.
                if (returnValue == DBNull.Value && typeof(T) == typeof(string))
                    returnValue = "";
                // A value already of type T is used as it is. A database null becomes default(T),
                // which is null for reference or nullable types and 0 for numbers. Anything else
                // goes through Convert.ChangeType to the underlying type, so a decimal 5 requested
                // as int? yields 5. A value that cannot be converted throws.
                ret.Add(returnValue is T typedValue ? typedValue : returnValue == DBNull.Value ? default(T)! : (T)Convert.ChangeType(returnValue, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)));
            }
            return ret;
        }

        /// <summary>
        /// Builds "SELECT DISTINCT returnField[,extraField] FROM table [WHERE ...] [ORDER BY ...]"
        /// from the strings exactly as given. Symbol, Name, Instruments and "Module='Bonds'" give
        /// "SELECT DISTINCT Symbol,Name FROM Instruments WHERE Module='Bonds'". With DISTINCT, SQL
        /// Server requires the ORDER BY fields to be in the select list.
        /// </summary>
        public static List<T> GetFieldValueList<T>(string module, string databaseTable, string whereSql, 
            string returnField, string extraField, string orderFields = "")
        {
            if (extraField == null)
                extraField = "";
            string sSql = "SELECT DISTINCT " + returnField;
            if (extraField != "")
                sSql += "," + extraField;
            sSql += " FROM " + databaseTable;
            if ((whereSql ?? "") != "")
                sSql += " WHERE " + whereSql;
            if ((orderFields ?? "") != "")
                sSql += " ORDER BY " + orderFields;
            return GetFieldValueList<T>(module, sSql, returnField, extraField);
        }

        /// <summary>
        /// Maps valueField text to display text. An empty key comes first, so a dropdown offers a
        /// blank choice. When a value repeats, its first row is kept.
        /// </summary>
        public static Dictionary<string, string> GetFieldValueDictionary(string module, string sSql, string valueField, 
            string displayField, bool includeValueInDisplay)
        {
            DataConnector currConn = GetConnectionForModule(module);
            Dictionary<string, string> ret = new Dictionary<string, string>();
            ret.Add("", "");            // Blank entry in dropdown
            DataTable queryTable = currConn.OpenDataTable(sSql);
            if (queryTable == null || queryTable.Rows.Count == 0)
                return ret;
            foreach (DataRow dataRow in queryTable.Rows)
            {
                string displayVal = dataRow[displayField]?.ToString();
                if (includeValueInDisplay)
                    displayVal = dataRow[valueField]?.ToString() + " (" + dataRow[displayField]?.ToString() + ")";
                // The DataRow indexer returns DBNull rather than null for a database null, so such
                // a row passes this check. Its key text is "", which is already present, so the
                // row is skipped.
                if (dataRow[valueField] != null)
                {
                    if (!ret.ContainsKey(dataRow[valueField]?.ToString()))
                        ret.Add(dataRow[valueField]?.ToString(), displayVal);
                }
            }
            return ret;
        }

        /// <summary>
        /// When displayField is empty only valueField is selected and it also serves as the display
        /// field.
        /// </summary>
        public static Dictionary<string, string> GetFieldValueDictionary(string module, string databaseTable, string whereSql, 
            string valueField, string displayField, string orderFields, bool includeValueInDisplay)
        {
            if (displayField == null)
                displayField = "";
            string sSql = "SELECT DISTINCT " + valueField;
            if (displayField != "")
                sSql += "," + displayField;
            else
                displayField = valueField;
            sSql += " FROM " + databaseTable;
            if ((whereSql ?? "") != "")
                sSql += " WHERE " + whereSql;
            if ((orderFields ?? "") != "")
                sSql += " ORDER BY " + orderFields;
            return GetFieldValueDictionary(module, sSql, valueField, displayField, includeValueInDisplay); 
        }

        /// <summary>
        /// Returns the .NET type of sField from a one-row query on sTable. Any failure, such as an
        /// unknown field or table, gives typeof(string).
        /// </summary>
        public static Type? GetFieldType(string module, string sTable, string sField)
        {
            Type retType = typeof(string);  // default
            try
            {
                DataConnector currConn = GetConnectionForModule(module);
                string sSql = "SELECT TOP 1 " + sField + " FROM " + sTable;
                DataTable queryTable = currConn.OpenDataTable(sSql);
                return queryTable.Columns[0].DataType;
            }
            catch (Exception)
            {
                return retType;
            }
        }

        /// <summary>
        /// Opens the module's connection if it is closed and fills a DataSet straight through
        /// SqlDataAdapter. It returns the first row's strRetField as a raw object, which may be
        /// DBNull. It returns "" when there is no Connection, and null on an exception, when there
        /// are no rows or when the column is missing.
        /// </summary>
        public static object? GetFieldValue(string module, string strQuery, string strRetField)
        {
            DataConnector currConn = GetConnectionForModule(module);
            DataSet objDataSet = new DataSet();
            SqlDataAdapter objDataAdpt;
            try
            {
                if (currConn.Connection == null)
                    return "";

                // Fill leaves open a connection it found open, so the connection stays open after
                // this call.
                if (currConn.Connection.State == ConnectionState.Closed)
                    currConn.Connection.Open();

                objDataAdpt = new SqlDataAdapter(strQuery, currConn.Connection);
                objDataAdpt.Fill(objDataSet, "RetVal");
            }
            catch (Exception)
            {
                return null;
            }
            if (objDataSet.Tables.Count > 0)
                if (objDataSet.Tables[0].Rows.Count > 0)
                    if (objDataSet.Tables[0].Columns.Contains(strRetField))
                        return objDataSet.Tables[0].Rows[0][strRetField];
            return null;
        }

        /// <summary>
        /// Builds a SELECT from its parts: a null strFields means "SELECT *", and an empty strTable
        /// leaves out FROM so that expressions alone can be selected. It returns the first column
        /// of the first row as a string.
        /// </summary>
        public static object? GetFieldValue(string module, string strTable, string strFields,
                                                    string strWhere, string strGroup = "", string strOrder = "", string defaultValue = "")
        {
            DataConnector currConn = GetConnectionForModule(module);
            string strQuery = "";
            DataSet objDataSet = new DataSet();
            SqlDataAdapter objDataAdpt;

            try
            {
                if (currConn.Connection == null)
                    return "";
                if (strFields != null)
                {
                    strQuery = "SELECT " + strFields;
                    if (strTable != null && strTable != "")
                        strQuery += " FROM " + strTable;
                }
                else strQuery = "SELECT * FROM " + strTable;
                if (strWhere != null && strWhere != "")
                    strQuery += " WHERE " + strWhere;
                if (strGroup != null && strGroup != "")
                    strQuery += " GROUP BY " + strGroup;
                if (strOrder != null && strOrder != "")
                    strQuery += " ORDER BY " + strOrder;

                if (currConn.Connection.State == ConnectionState.Closed)
                    currConn.Connection.Open();

                objDataAdpt = new SqlDataAdapter(strQuery, currConn.Connection);
                objDataAdpt.Fill(objDataSet, "RetVal");
            }
            catch (Exception)
            {
                return null;
            }
            // An empty value or a DBNull, whose ToString is "", gives defaultValue, as does a
            // result with no rows. A SUM over no matching rows returns one null row and so also
            // yields defaultValue.
            if (objDataSet.Tables.Count > 0)
                if (objDataSet.Tables[0].Rows.Count > 0)
                    if (!string.IsNullOrEmpty(objDataSet.Tables[0].Rows[0][0].ToString()))
                        return objDataSet.Tables[0].Rows[0][0].ToString();
            return defaultValue;
        }

        /// <summary>
        /// One static field shared by every caller, set by CreateTable and DropTable, not stored
        /// per call.
        /// </summary>
        public static string ErrorMsg = "";     // To return error message from CreateTable procedure
    }
}
