/*
 * Wraps one SqlConnection and turns caller-supplied table names, field lists and clause text into
 * SQL that runs through SqlDataAdapter or SqlCommand. The constructor opens the connection through
 * ConnectToDatabase, and most query methods reopen it first if it has been closed. Failures are
 * mostly logged to the shared Logger and copied into ErrorMessage; some methods rethrow, others
 * return an empty table, an empty string, zero or null. Reflection helpers map DataRows onto
 * objects, and they map objects back into field/value dictionaries that UpdateRecord turns into a
 * count query followed by an INSERT, an UPDATE, or a DELETE then INSERT. UpdateRowsToBase instead
 * reads DataRowState to choose a parameterized UPDATE, INSERT or DELETE for each row.
 */
using CommonUtilsCore;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DBConnectionCore
{
	/// <summary>
    /// Summary description for DataConnector.
    /// </summary>  
    [DesignerCategory("")]
    public class DataConnector
    {
        /// <summary>
        /// Database connection
        /// </summary>
        public SqlConnection Connection;   
        
        /// <summary>
        /// Passes the last error mesage in case of error
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Passes the SQL statement executed in OpenDatatable
        /// </summary>
        public string SQLStatement { get; set; }

        /// <summary>
        /// log the entries 
        /// </summary>
        private Logger log;

        /// <summary>
        /// True if there is a connection to the a datast 
        /// </summary>
        public bool HasConnection;

		/// <summary>
		/// Collation for database 
		/// </summary>
		public string Collation = "Danish_Norwegian_CI_AS";

		/// <summary>
		/// Commands to be intercepted for execution in the data table object 
		/// </summary>
		string[] ExeCommands = "UPDATE ;INSERT ;CREATE ;DROP ; INTO ".Split(';');
		
		/// <summary>
		/// True if Microsoft SQL Server is used.
		/// </summary>
		public bool SQLServer = true;

		/// <summary>
		/// Used where a larger database holds several smaller and the understanding is 
		/// thant the prefix is a database name in the server 
		/// </summary>
		public string DatabasePrefix = "";

		/// <summary>
		/// SQL parser. 
		/// </summary>
		public ISQLParser SQLParse = null;
			


        /// <summary>
        /// Initiates the data objects.
        /// </summary>
        /// <param name="connectionInfo">Database connection information</param>
        /// <param name="sqlParser">SQL Parser to use</param>
        /// <param name="inLog">Active log or null </param>
        public DataConnector(IDatabaseConnectionInfo connectionInfo, ISQLParser sqlParser, ref Logger inLog)
        {
			// Settings are copied before connecting so they are set even if the connection fails;
			// ConnectToDatabase assigns Collation and DatabasePrefix again from the same info
			// object.
			Collation = connectionInfo.Collation;
			SQLServer = connectionInfo.IsSQLServer;
			DatabasePrefix = connectionInfo.DatabasePrefix;

			// inLog is passed by ref, so when the caller passes null the new Logger is also
			// written back into the caller's variable, and both sides then log to the same
			// instance.
			if (inLog == null)
				inLog = new Logger();
			log = inLog;

			SQLParse = sqlParser;

			//Init the database connections
			string result = ConnectToDatabase(connectionInfo );

			// ConnectToDatabase reports failure by returning the exception message rather than
			// throwing, so a constructed object may have no open connection; callers must check
			// ErrorMessage or HasConnection.
			if (result != string.Empty)
			{
				ErrorMessage = result;
				inLog.Log(result, Logger.LogLevel.ERROR);
			}
        }

        /// <summary>
        /// Handles database connection 
        /// </summary>
        /// <param name="connectionInfo">Connection information</param>
        public string ConnectToDatabase(IDatabaseConnectionInfo connectionInfo)         
        {
			// The first attempt uses the connection string exactly as the info object builds it
			// now; the fallback below reads ConnectionString again after clearing
			// IsTrustedConnection, so its effect depends on how the info object builds the string
			// from that flag.
			string strCon = connectionInfo.ConnectionString;
			Collation = connectionInfo.Collation;
			DatabasePrefix = connectionInfo.DatabasePrefix;
			SqlConnection thisConnection = new SqlConnection(strCon);
			try
			{
				// On success the opened connection becomes the single Connection shared by every
				// later call on this object.
				thisConnection.Open();
				Connection = thisConnection;
			}
			catch (Exception Ex)
			{
				//Try with trusted connection = false 
				if (connectionInfo.IsTrustedConnection)
				{
					// This changes the caller's connection info object itself, so later connects
					// with the same object start with the flag already false.
					connectionInfo.IsTrustedConnection = false;
					thisConnection = new SqlConnection(connectionInfo.ConnectionString);
					try
					{
						thisConnection.Open();
						Connection = thisConnection;
					}
					catch (Exception ex2)
					{
						// Only a failure of the second attempt is logged here; a first-attempt
						// failure without the trusted flag returns its message unlogged and is
						// logged by the constructor.
						log.Log(ex2, ex2.Message, Logger.LogLevel.ERROR);
						return ex2.Message;
					}
				}
				else
				{
					return Ex.Message;
				}
			}
			// HasConnection is only ever assigned true in this class, so a later failed call to
			// ConnectToDatabase leaves an earlier true value in place.
			HasConnection = true;

			return String.Empty;
        }

        /// <summary>
        /// Runs a query and returns the results 
        /// </summary>
        /// <param name="strTable">Database table name</param>
        /// <param name="strFields">Fields to be rerurned comma delimited</param>
        /// <param name="strWhere">Where clause</param>
        /// <param name="strGroup">group by fields</param>
        /// <param name="strOrder">Order by fields</param>
        /// <param name="strDataTableName">Name of the created data table object</param>
        /// <returns></returns>
        public DataTable GetDataTableValues(string strTable, string strFields, string strWhere, string strGroup,
			string strOrder, string strDataTableName)
        {
			log.SetBookmark();
			//Init
			ErrorMessage = "";
			string strQuery = "";
			// This placeholder is replaced by the table Fill returns, which is then renamed to
			// strDataTableName.
			DataTable retDataTable = new DataTable(strTable);

			#region try
			try
			{
				//Build the query string 
				if (strFields != null)
				{
					// Only null selects every column; any other value, including an empty string,
					// is placed between SELECT and FROM exactly as given.
					strQuery = "SELECT " + strFields + " FROM " + strTable;
				}
				else
				{
					strQuery = "SELECT * FROM " + strTable;
				}
				if ((strWhere != null) && ((strWhere != "")))
				{
					// Leading AND is stripped so clauses built by appending " AND x=1" pieces can
					// be passed directly, for example " AND Id=5" becomes "Id=5" and then " WHERE
					// Id=5"; the five-character form is removed first, then the four-character
					// form.
					if (strWhere.ToUpper().StartsWith(" AND "))
					{
						strWhere = strWhere.Substring(5);
					}
					if (strWhere.ToUpper().StartsWith("AND "))
					{
						strWhere = strWhere.Substring(4);
					}
					// A " WHERE " keyword is added only when the clause does not already start
					// with one of the listed keywords; otherwise the clause text is appended
					// unchanged.
					if (!strWhere.Trim().ToUpper().StartsWith("WHERE") && 
						!strWhere.Trim().ToUpper().StartsWith("AND ") && 
						!strWhere.Trim().ToUpper().StartsWith(" OR "))
					{
						strQuery += " WHERE ";
					}
					strQuery += strWhere;
				}
				if ((strGroup != null) && (strGroup != ""))
				{
					strQuery += " GROUP BY " + strGroup;
				}
				if ((strOrder != null) && (strOrder != ""))
				{
					strQuery += " ORDER BY " + strOrder;
				}

				// A missing connection is logged to both the global and the instance log and
				// returns an empty, unnamed table instead of throwing.
				if (Connection == null)
				{
                    ErrorMessage = "No database connection!";
					CommonUtilsCore.GlobalLog.StaticLog.Log(ErrorMessage, Logger.LogLevel.ERROR);
                    log.Log(
						"GetDataTableValues",
						"Error fetching records for the query: " +
						Environment.NewLine + strQuery + ". Possible cause: " +
						Environment.NewLine + ErrorMessage,
						Logger.LogLevel.ERROR);
                    return new DataTable();
				}

				// The shared connection may have been closed by other code, so it is reopened
				// before filling.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				// Only a Memo surrounded by spaces is bracketed, for example "SELECT Id, Memo
				// FROM" becomes "SELECT Id, [Memo] FROM", while "SELECT Memo, Id" is left as it
				// is.
				strQuery = strQuery.Replace(" Memo ", " [Memo] ");
				// Fill catches query errors itself and returns an empty table with ErrorMessage
				// set, so the catch below sees mainly failures from opening the connection or
				// renaming the table.
				retDataTable = Fill(strQuery, strTable);
				retDataTable.TableName = strDataTableName;
				
			}
			#endregion
			#region catch
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				CommonUtilsCore.GlobalLog.StaticLog.Log(ex, ex.Message, Logger.LogLevel.ERROR); 
				log.Log(ex,
					"GetDataTableValues",
					"Error fetching records for the query: " +
					Environment.NewLine + strQuery + ". Possible cause: " +
					Environment.NewLine + ex.ToString(),
					Logger.LogLevel.ERROR);
				// Unlike Fill, this method rethrows after logging, so callers such as
				// CreateListFromDatabaseTable get the exception.
				throw;
			}
			#endregion

			return retDataTable;

        }

        /// <summary>
        /// Runs the query with a long timeout and never throws; a failed query returns an empty
        /// table named strTable, so callers can tell failure from an empty result only through
        /// ErrorMessage. It does not open the connection itself; SqlDataAdapter.Fill opens a closed
        /// connection for the call and closes it again afterwards.
        /// </summary>
        private DataTable Fill(string strQuery, string strTable)
        {
			DataTable retDataTable = new DataTable(strTable);
			#region try
			try
			{
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				// 600 seconds gives long-running reports up to ten minutes before the command
				// times out.
				dbDataSetCommand.SelectCommand.CommandTimeout = 600;
				dbDataSetCommand.Fill(retDataTable);
				return retDataTable;
			}
			#endregion
			#region catch
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				log.Log(ex, "Fill",
					"Error fetching records for the query: " +
					Environment.NewLine + strQuery + ". Possible cause: " + 
					Environment.NewLine + ex.ToString(),
					Logger.LogLevel.ERROR);
				return retDataTable;
			}
			#endregion

		}

        /// <summary>
        /// Fills a datatable object 
        /// </summary>
        /// <param name="strQuery">Query used to populate the datatable</param>
        /// <returns></returns>
        public DataTable FillDataTable(string strQuery)
        {
			// Unlike GetDataTableValues there is no null-connection check and no reopen; the
			// adapter itself opens a closed connection, and any error is logged and rethrown.
			log.SetBookmark();
			//Init
			ErrorMessage = "";
			DataTable retDataTable = new DataTable(); 
			
			#region Try
			try
			{
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				// At 60 seconds this is a tenth of the timeout Fill uses, so a slow query can
				// succeed through OpenDataTable and time out here.
				dbDataSetCommand.SelectCommand.CommandTimeout = 60; //will allow the query to run 60 seconds.
				dbDataSetCommand.Fill(retDataTable);
			}
			#endregion
			#region Catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;
                log.Log(
					e,
					"FillDataTable",
					"Error filling data table for the query: " +
					Environment.NewLine + strQuery + ". Possible cause: " +
					Environment.NewLine + e.ToString(),
					Logger.LogLevel.ERROR);
				throw;
			}
			#endregion

			return retDataTable;
        }

        /// <summary>
        /// legacy handling made to function like oledb stquff
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="Kriterier"></param>
        /// <param name="RetFelt"></param>
        /// <returns></returns>
        public object FinnFeltVerdi(string Table, string Kriterier, string RetFelt)
        {
                // Delegates with an empty fourth argument; the four-argument overload builds the
                // query only from table, criteria and return field.
                return FinnFeltVerdi(Table, Kriterier, RetFelt, "");
        }

        public object FinnFeltVerdi(string Table, string Kriterier, string RetFelt, string HjelpeKolonne)
        {

            // "[First Record]" or empty criteria produce no WHERE, so the result is the first
            // column of whichever row the server returns first.
            if ((Kriterier == "[First Record]") || (Kriterier.Length == 0))
            {
                Kriterier = "";
            }
            else
            {
                Kriterier = " WHERE " + Kriterier;
            }

            //Add square brackets in case the field name contains a space 
            if (!Table.StartsWith("[") && !Table.EndsWith("]"))
            {
                Table = "[" + Table + "]";
            }

            // Three strings bind to the six-parameter GetFieldValue with its defaults; because
            // Kriterier already starts with " WHERE ", that method appends it as is, for example
            // Table "T", criteria "Id=3", field "Name" gives "SELECT Name FROM [T] WHERE Id=3".
            return GetFieldValue(Table, RetFelt, Kriterier);
        }

        /// <summary>
        /// Fetches a field value and returns a string 
        /// </summary>
        /// <param name="strTable">Table name </param>
        /// <param name="strFields">Field to fetch. If null all fields are fetched</param>
        /// <param name="strWhere">Where clause</param>
        /// <param name="strGroup">Group by </param>
        /// <param name="strOrder">Order by</param>
        /// <returns></returns>
        public string GetFieldValue(string strTable, string strFields, string strWhere, string strGroup = "",
			string strOrder = "", string defaultValue = "")
        {
			//Init
			string strQuery = "";
			// A DataSet rather than a DataTable is used so that a failed Fill leaves no tables,
			// which the checks after the catch treat as no result.
			DataSet dataset = new DataSet();
			#region  Try
			try
			{
				//Build the query string 
				if (Connection == null)
				{
					// With no connection the empty string is returned, not defaultValue.
					return "";
				}

				if (strFields != null)
				{
					strQuery = "SELECT " + strFields;
					// The FROM part is optional when fields are given, so an expression such as
					// strFields "1+1" with an empty table runs as "SELECT 1+1".
					if (strTable != null && strTable != "")
					{
						strQuery += " FROM " + strTable;
					}
				}
				else
				{
					strQuery = "SELECT * FROM " + strTable;
				}

				if ((strWhere != null) && ((strWhere != "")))
				{
					// A clause that already starts with "WHERE " in upper case, after any leading
					// spaces, is appended with only a separating space; any other clause gets "
					// WHERE " in front.
					if (strWhere.TrimStart().StartsWith("WHERE "))
					{
						strQuery = strQuery + " " + strWhere;
					}
					else
					{
						strQuery = strQuery + " WHERE " + strWhere;
					}
				}

				if ((strGroup != null) && (strGroup != ""))
				{
					strQuery = strQuery + " GROUP BY " + strGroup;
				}

				if ((strOrder != null) && (strOrder != ""))
				{
					strQuery = strQuery + " ORDER BY " + strOrder;
				}

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				// No CommandTimeout is set here, so the SqlCommand default applies rather than the
				// longer timeouts used by Fill and FillDataTable.
				dbDataSetCommand.Fill(dataset, "RetVal");
			}
			#endregion
			#region  Catch
			catch (Exception e)
			{
				// Errors are only logged; execution falls through to the checks below, which
				// return defaultValue because the DataSet has no table.
				log.Log(e, "Error fetching records for the query: " + Environment.NewLine + strQuery + 
					". Possible cause: " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion
			// Only the first column of the first row is returned; no rows, or a NULL or empty
			// value (DBNull.ToString() gives an empty string), all return defaultValue, so with
			// defaultValue "0" a missing row and a stored 0 look the same.
			if (dataset.Tables.Count > 0)
			{
				if (dataset.Tables[0].Rows.Count > 0)
				{
					if (!string.IsNullOrEmpty(dataset.Tables[0].Rows[0][0].ToString()))
					{
						return dataset.Tables[0].Rows[0][0].ToString();
					}
				}
			}
			return defaultValue;
		}

        /// <summary>
        /// Runs a complete caller-written query and returns the named column of the first row as
        /// text, or an empty string when the query fails, returns no rows, lacks that column or
        /// holds NULL there.
        /// </summary>
        public string GetFieldValue(string strQuery, string strRetField)
        {
			//Init
			DataSet dataset = new DataSet();

			#region  Try
			try
			{
				//Build the query string 
				if (Connection == null)
				{
					return "";
				}

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				dbDataSetCommand.Fill(dataset, "RetVal");
			}
			#endregion
			#region  Catch
			catch (Exception e)
			{
				log.Log(e, "Error fetching records for the query: " + Environment.NewLine + strQuery + 
					". Possible cause: " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion

			if (dataset.Tables.Count > 0)
			{
				if (dataset.Tables[0].Rows.Count > 0)
				{
					// Checking the column first avoids an ArgumentException when the query did not
					// return strRetField.
					if (dataset.Tables[0].Columns.Contains(strRetField))
					{
						if (!string.IsNullOrEmpty(dataset.Tables[0].Rows[0][strRetField].ToString()))
						{
							return dataset.Tables[0].Rows[0][strRetField].ToString();
						}
					}
				}
			}
			return "";
        }

		/// <summary>
		/// Returns the named column from every row of a caller-written query; a missing connection,
		/// a failed query, no rows or a missing column all give an empty list rather than null.
		/// </summary>
		public List<string> GetListFromField(string strQuery, string strRetField)
		{
			//Init
			DataSet dataset = new DataSet();

			#region  Try
			try
			{
				//Build the query string 
				if (Connection == null)
				{
					return new List<string>();
				}

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				dbDataSetCommand.Fill(dataset, "RetVal");
			}
			#endregion
			#region  Catch
			catch (Exception e)
			{
				log.Log(e, "Error fetching records for the query: " + Environment.NewLine + strQuery + 
					". Possible cause: " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion

			if (dataset.Tables.Count > 0)
			{
				if (dataset.Tables[0].Rows.Count > 0)
				{
					if (dataset.Tables[0].Columns.Contains(strRetField))
					{
						if (!string.IsNullOrEmpty(dataset.Tables[0].Columns[strRetField].ToString()))
						{
							// Database NULLs become null entries rather than being dropped, so
							// rows "A", NULL, "B" give a three-item list ["A", null, "B"].
							return dataset.Tables[0].AsEnumerable().Select(r => r.IsNull(strRetField) ? null : r[strRetField].ToString()).ToList();
						}
					}
				}
			}
			return new List<string>();
		}

        /// <summary>
        /// Returns the number of hits for a query
        /// </summary>
        /// <param name="strTable">Table name </param>
        /// <param name="strWhere">Where clause</param>
        /// <param name="strGroup">Group by </param>
        /// <returns></returns>
        public long GetRecordCount(string strTable, string strWhere, string strGroup = "")
        {
			//Init
			string strQuery = "";
			// Zero is returned both for a real count of zero and after an error or a missing
			// connection, so the result alone cannot tell them apart.
			long retVal = 0;
			try
			{
				//Build the query string 
				if (Connection == null)
				{
					return 0;
				}

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				// The count column is aliased RecCount; with strGroup set the query returns one
				// count per group, and ExecuteScalar takes only the first group's count.
				strQuery = "SELECT Count(*) RecCount FROM " + strTable;
				if ((strWhere != null) && ((strWhere != "")))
				{
					strQuery = strQuery + " WHERE " + strWhere;
				}
				if ((strGroup != null) && (strGroup != ""))
				{
					strQuery = strQuery + " GROUP BY " + strGroup;
				}

				retVal = (int)(new SqlCommand(strQuery, Connection)).ExecuteScalar();
			}
			#region  Catch
			catch (Exception e)
			{
				log.Log(e, "Error fetching record count for the query: " + Environment.NewLine + strQuery + 
					". Possible cause: " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion
			return retVal;
        }

        /// <summary>
        /// Executes a stored procedure and returns the result in a datatable 
        /// </summary>
        /// <param name="strProcName"></param>
        /// <param name="strParameters"></param>
        /// <param name="strDataTableName"></param>
        /// <returns></returns>
        public DataTable ExecStoredProc(string strProcName, string strParameters, string strDataTableName)
        {
			//Init
			string strQuery = "EXEC " + strProcName.Trim();
			// The result table takes strDataTableName, and strParameters is appended raw, so
			// "@Id=5, @Name='x'" with procedure "dbo.P" runs "EXEC dbo.P @Id=5, @Name='x'".
			DataTable retDataTable = new DataTable(strDataTableName);

			if (strParameters != null)
			{
				strQuery = strQuery + " " + strParameters;
			}

			#region  try
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataAdapter dbDataSetCommand = new SqlDataAdapter(strQuery, Connection);
				dbDataSetCommand.Fill(retDataTable);
			}
			#endregion
			#region  catch
			catch (Exception e)
			{
				log.Log(e, "Error fetching records for the query: " + Environment.NewLine + strQuery + 
					". Possible cause: " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
				ErrorMessage = e.Message;
				// ErrorMessage is set and the exception is rethrown, so callers get both the
				// message and the exception.
				throw;
			}
			#endregion
			return retDataTable;
        }

        /// <summary>
        /// Execute a databse command 
        /// </summary>
        /// <param name="str">SQL string</param>
        public int Execute(string str)
        {
			// Runs any statement on the current connection without reopening it; a closed or null
			// Connection fails inside the try and returns 0.
			ErrorMessage = "";
			// Only the marker followed by exactly "\r\n" is removed; a marker followed by "\n"
			// alone stays in the SQL text.
			if (str.Contains("--Converted SQL:\r\n"))
			{
				str = str.Replace("--Converted SQL:\r\n", "");
			}

			#region  try
			try
			{
				SqlCommand Command = new SqlCommand(str, Connection);
                int numobjects = Command.ExecuteNonQuery();
                return numobjects;
			}
			#endregion
			#region  catch
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				// Failure returns 0, which also results from a statement that matched no rows, so
				// callers must check ErrorMessage; ExecuteNonQuery itself returns -1 for
				// statements that report no row count.
				return 0;
			}
			#endregion
		}

        /// <summary>
        /// Checks if the query contains a command not intended for a data table
        /// </summary>
        /// <param name="expr">Actual expression</param>
        /// <returns></returns>
        private bool ContainsCommand(string expr)
        {
            // Matching is by substring on the upper-cased text against entries that keep their
            // spaces, so "select a into b" matches " INTO " and "UPDATE T" matches "UPDATE ",
            // while "UPDATED" does not match because the entry needs a trailing space.
            for (int LcvCmd = 0; LcvCmd <= ExeCommands.GetUpperBound(0); LcvCmd++)
            {
                if (expr.ToUpper().Contains(ExeCommands[LcvCmd]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts a table into database table 
        /// </summary>
        /// <param name="strTable">Database table name</param>
        /// <param name="strFields">Database field names comma delimited</param>
        /// <param name="strValues">Values to insert comma delimited</param>
        /// <returns></returns>
        public int InsertTable(string strTable, string strFields, string strValues)
        {
			log.SetBookmark();
			//Init 
			ErrorMessage = "";
			int retVal = 0;

			// Values go into the SQL exactly as given, so text values must already be quoted;
			// ("T", "A,B", "1,'x'") gives "INSERT INTO T(A,B) VALUES (1,'x')".
			string strQuery = "INSERT INTO " + strTable.Trim() + "(" + strFields.Trim() + ") VALUES (" + strValues + ")";

			#region  try
			try
			{
				// A null Connection throws here inside the try, so the call logs the error and
				// returns 0.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlCommand sqlcommand = new SqlCommand(strQuery, Connection);

				retVal = sqlcommand.ExecuteNonQuery();
			}
			#endregion
			#region  catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				log.Log(e, "Error inserting into database: " + Environment.NewLine + e.ToString() + ". The SQL :" + 
					Environment.NewLine + strQuery, Logger.LogLevel.ERROR);
			}
			#endregion
			// The result is the number of rows affected, or 0 after an error with ErrorMessage
			// set.
			return retVal;
        }

        /// <summary>
        /// Inserts a table into database table 
        /// </summary>
        /// <param name="strTable">Database table name</param>
        /// <param name="dictFields">Database dictionary of fields and values to insert </param>
        /// <returns></returns>
        public int InsertTable(string strTable, Dictionary<string, string> dictFields)
        {
			log.SetBookmark();
			//Init 
			ErrorMessage = "";
			int retVal = 0;

			string strQuery;
			string Fields = "";
			string Values = "";
			// An empty dictionary returns 0 before any SQL is built.
			if (dictFields.Count == 0)
			{
				return 0;
			}
			foreach (KeyValuePair<string, string> kvp in dictFields)
			{
				// Entries with a null or empty value, and the AutoID key, are left out so the
				// database fills identity and default values; {AutoID:"7", Name:"'Ann'", Age:"",
				// Id:"3"} gives "INSERT INTO T(Name,Id) VALUES ('Ann',3)".
				if (kvp.Value != null && kvp.Value != "")
				{
					if (kvp.Key != "AutoID")
					{
						Fields = Fields + kvp.Key + ",";
						Values = Values + kvp.Value + ",";
					}
				}
			}
			// Each loop pass appends a trailing comma, so the last character of both lists is cut
			// off here.
			Fields = Fields.Substring(0, (Fields.Length - 1));
			Values = Values.Substring(0, (Values.Length - 1));

			strQuery = "INSERT INTO " + strTable.Trim() + "(" + Fields.Trim() + ") VALUES (" + Values + ")";

			#region  try
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlCommand sqlcommand = new SqlCommand(strQuery, Connection);

				retVal = sqlcommand.ExecuteNonQuery();
			}
			#endregion
			#region  catch
			catch (Exception e)
			{
				// Unlike the other methods, ErrorMessage here holds the full text including the
				// SQL statement, not just the exception message.
				string errMessage = "Error inserting into database: " + Environment.NewLine + e.Message + ". The SQL :" + 
					Environment.NewLine + strQuery;
				ErrorMessage = errMessage;
				log.Log(e,
					errMessage,
					Logger.LogLevel.ERROR);
			}
			#endregion
			return retVal;
        }

        /// <summary>
        /// Deletes a table or row from a database
        /// </summary>
        /// <param name="strTable">Database table name</param> 
        /// <param name="strWhereClause">WHERE clase or NULL for entire table</param>
        public int DeleteTable(string strTable, string strWhereClause)
        {
			log.SetBookmark();
			//Init 
			ErrorMessage = "";
			int retVal = 0;
			string strQuery;

			// Only null means the whole table; a null clause gives "DELETE T", which removes every
			// row, while an empty string still gets a WHERE keyword.
			if (strWhereClause != null)
			{
				strQuery = "DELETE FROM " + strTable.Trim() + " WHERE " + strWhereClause.Trim();
			}
			else
			{
				strQuery = "DELETE " + strTable.Trim();
			}

			#region  try
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlCommand sqlcommand = new SqlCommand(strQuery, Connection);
				retVal = sqlcommand.ExecuteNonQuery();
			}
			#endregion
			#region  catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				log.Log(
					e,
					"Error deleting table; the query: "
						+ Environment.NewLine + strQuery
						+ ". Exception : " + Environment.NewLine
						+ e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion

			return retVal;
        }


        /// <summary>
        /// Updates a database table 
        /// </summary>
        /// <param name="strTable">Table name</param>
        /// <param name="strSetClause">The set string (eample "X=ABC")</param>
        /// <param name="strWhere">Where clause</param>
        public int UpdateTable(string strTable, string strSetClause, string strWhere)
        {
			log.SetBookmark();
			//Init 
			ErrorMessage = "";
			int retVal = 0;
			string strQuery = "UPDATE " + strTable.Trim() + " SET " + strSetClause;
			// A null, empty or "[ALL]" clause adds no WHERE, so the SET applies to every row in
			// the table; strSetClause is used exactly as given, for example "X='ABC', Y=1".
			if ((strWhere != null) && ((strWhere != "")) && (strWhere != "[ALL]"))
			{
				strQuery = strQuery + " WHERE " + strWhere.Trim();
			}

			#region  try
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlCommand sqlcommand = new SqlCommand(strQuery, Connection);
				retVal = sqlcommand.ExecuteNonQuery();
			}
			#endregion
			#region  catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;

				log.Log(e,
					"Error updating table; the query: " + Environment.NewLine + strQuery + ". Exception : " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
			}
			#endregion

			return retVal;
        }

        /// <summary>
        /// Deletes a database view
        /// </summary>
        public bool DeleteView(string viewName)
        {
			string strQuery = "";

			// The name is compared with LIKE after single quotes are doubled, so "%" or "_" in
			// viewName act as wildcards in this existence check.
			strQuery = "IF EXISTS " +
				"(SELECT * FROM dbo.sysobjects " +
				"WHERE xtype = 'V' AND [name] like '" + viewName?.Replace("'", "''") + "') " +
				"SELECT DISTINCT 'TRUE' AS RetVal ELSE SELECT DISTINCT 'FALSE' AS RetVal";


            // The check returns one row holding 'TRUE' or 'FALSE', read below through the RetVal
            // column.
            SqlDataReader odr = OpenDataReader(strQuery);

			//delete view first
			if (odr.Read())
			{
				string retVal = odr["RetVal"].ToString();
				// The reader is closed before the DROP because the connection cannot run another
				// command while a reader is still open on it.
				odr.Close();
				if (retVal == "TRUE")
				{
					// QuoteIdentifier wraps the name in square brackets, doubling any "]", so
					// names with spaces can be dropped.
					strQuery = "DROP VIEW dbo." + new SqlCommandBuilder().QuoteIdentifier(viewName);

					SqlCommand cmd = new SqlCommand(strQuery, Connection);

					try
					{
						cmd.ExecuteNonQuery();
					}
					catch (SqlException ex)
					{
						ErrorMessage = ex.Message;

						log.Log("Error deleting view " + viewName + Environment.NewLine +
							"Exception : " + Environment.NewLine + ex.ToString(), Logger.LogLevel.ERROR);
						// False is returned only when the DROP fails; a view that does not exist
						// gives true.
						return false;
					}
				}
			}
			odr.Close();
			return true;
        }

        public bool ViewExists(string viewName)
        {
			bool retVal = false;
			try
			{
				// The name is passed as a parameter; if this lookup throws, the fallback below
				// tries a zero-row select from the name itself.
				string strQuery = "select case when exists((select * from information_schema.views where table_name = @name)) then 1 else 0 end";
				SqlCommand cmd = new SqlCommand(strQuery, Connection);
				cmd.Parameters.AddWithValue("@name", viewName);

				retVal = ((int)cmd.ExecuteScalar() == 1);
			}
			catch
			{
				try
				{
					retVal = true;
					// "where 1 = 0" returns no rows, so the statement only tests whether the name
					// can be selected from; success keeps the true set just above.
					string Query = "select 1 from " + viewName + " where 1 = 0";
					SqlCommand cmd = new SqlCommand(Query, Connection);
					cmd.ExecuteNonQuery();
				}
				catch
				{
					retVal = false;
				}
			}

			return retVal;
        }

        public bool TableExists(string tableName)
        {
			bool retVal = false;
			try
			{
				// INFORMATION_SCHEMA.TABLES lists views as well as base tables, so a view name
				// also gives true here.
				string strQuery = "select case when exists((select * from information_schema.tables where table_name = @name)) then 1 else 0 end";
				SqlCommand cmd = new SqlCommand(strQuery, Connection);
				cmd.Parameters.AddWithValue("@name", tableName);

				retVal = ((int)cmd.ExecuteScalar() == 1);
			}
			catch
			{
				try
				{
					retVal = true;
					// The same zero-row probe as ViewExists: if the select compiles and runs,
					// retVal stays true; any error sets it to false.
					string Query = "select 1 from " + tableName + " where 1 = 0";
					SqlCommand cmd = new SqlCommand(Query, Connection);
					cmd.ExecuteNonQuery();
				}
				catch
				{
					retVal = false;
				}
			}

			return retVal;
        }
        public DataTable OpenDataTable(string strSql)
        {
			log.SetBookmark();
			DataTable retTable = new DataTable("retTable");
			ErrorMessage = "";

			#region try
			try
			{
				// SQLStatement keeps the last SQL passed in, whether or not it succeeds.
				SQLStatement = strSql;
				// Fill returns an empty table with ErrorMessage set when the query fails, so a
				// failed query usually comes back as an empty table rather than null; null is
				// returned only for exceptions raised outside Fill.
				retTable = Fill(strSql, "retTable");

				if (retTable.Rows.Count > 0)
				{
					// Only results with at least one row are logged, and at the ALL level, so
					// empty results leave no trace in the log.
					log.Log("OpenDataTable", string.Format( "Query: {0}{1}Returning rows: {2}", strSql, Environment.NewLine, retTable.Rows.Count.ToString()), Logger.LogLevel.ALL );
				}
				return retTable;
			}
			#endregion
			#region Catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				if (log != null)
				{
					log.Log(e, "Error opening DataTable; the query: " + Environment.NewLine + strSql + ". Exception : " + 
						Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
				}
				return null;
			}
			#endregion
		}

        public SqlDataReader OpenDataReader(string strSql)
        {
			#region Try
			try
			{
				// The returned reader keeps the shared connection busy, so the caller must close
				// it before another command runs on this connection.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlCommand cmd = new SqlCommand(strSql, Connection);
				SqlDataReader reader = cmd.ExecuteReader();
				return reader;
			}
			#endregion
			#region Catch
			catch (Exception e)
			{
				ErrorMessage = e.Message;

				log.Log(e, "Error opening datareader; the query: " + Environment.NewLine + strSql + 
					". Exception : " + Environment.NewLine + e.ToString(), Logger.LogLevel.ERROR);
				// Errors return null with ErrorMessage set; callers that call Read() directly on
				// the result then fail with a NullReferenceException.
				return null;
			}
			#endregion
		}

        public int UpdateRecord(string strTable, string strWhere, string strFields, string strValues)
        {
			log.SetBookmark();
			ErrorMessage = "";
			int retVal = 0;
			string strQuery;
			int numRecords = 0;
			// With a null clause the count stays 0, so the call always inserts.
			if (strWhere != null)
			{
				strQuery = "SELECT Count(*) As TotRec FROM " + strTable.Trim() + " WHERE " + strWhere.Trim();
				SqlDataReader SqlDr = OpenDataReader(strQuery);
				SqlDr.Read();
				numRecords = int.Parse(SqlDr["TotRec"].ToString());
				SqlDr.Close();
			}

			// With no matching row the same field and value lists are inserted as a new row.
			if (numRecords == 0)
			{
				retVal = InsertTable(strTable, strFields, strValues);
			}
			else
			{
				string strSetClause = "";

                string[] comma = { "," };
                string[] arrFields = strFields.Split(comma, StringSplitOptions.None);
                // A comma inside a quoted text value does not split it.
                string[] arrValues = Regex.Split(strValues, ",(?=(?:[^']*'[^']*')*[^']*$)");

                // Field i is paired with value i from the quote-aware split, so fields "A,B" with
                // values "1,'x,y'" give "A=1,B='x,y'".
                for (int i = 0; i < arrFields.Length; i++)
                {
					strSetClause = strSetClause + arrFields[i] + "=" + arrValues[i] + ",";
				}
                strSetClause = strSetClause.Substring(0, (strSetClause.Length - 1));
				// The UPDATE uses the same clause as the count, so it changes every matching row.
				retVal = UpdateTable(strTable, strSetClause, strWhere);
			}

			return retVal;
        }

		public int UpdateRecord(string strTable, string strWhere, Dictionary<string, string> dictFields, bool doNotAdd = false, bool doNotUpdate = false)
        {
			log.SetBookmark();
			ErrorMessage = "";
			if (this == null)
			{
				return 0;
			}
			int retVal = 0;
			ErrorMessage = "";
			string strQuery;
			int numRecords = 0;
			// No criteria (a new record without its key): nothing to update, so it is added.
			if (!string.IsNullOrWhiteSpace(strWhere))
			{
				// The count uses the same clause as the later DELETE or UPDATE, so those
				// statements affect exactly the rows counted here.
				strQuery = "SELECT Count(*) As TotRec FROM " + strTable.Trim();
				if (strWhere.Trim() != "")
				{
					strQuery = strQuery + " WHERE " + strWhere.Trim();
				}
				SqlDataReader SqlDr = OpenDataReader(strQuery);
				// A null reader means the count query failed; with ErrorMessage set the method
				// returns 0 without inserting.
				if (SqlDr != null)
				{
					SqlDr.Read();
					numRecords = int.Parse(SqlDr["TotRec"].ToString());
					SqlDr.Close();
				}
				else
				{
					if (ErrorMessage != "")
						return 0;
				}
			}

			// Duplicates are collapsed: if 3 rows match, DeleteTable removes all 3, the count is
			// reset to 0 and InsertTable adds one row, so the method returns 1; with doNotAdd set,
			// the result stays at the delete count of 3.
			if (numRecords > 1)
			{
                retVal = DeleteTable(strTable, strWhere);
                numRecords = 0;
			}

			if (numRecords == 0)
			{
				if (!doNotAdd)
				{
					retVal = InsertTable(strTable, dictFields);
				}
			}
			else
			{
				string strSetClause = "";
				// Unlike InsertTable, entries with null or empty values are not filtered out here;
				// only AutoID is skipped, and each value is placed after "=" as given.
				foreach (KeyValuePair<string, string> kvp in dictFields)
				{
					if (kvp.Key != "AutoID")
					{
						strSetClause = strSetClause + kvp.Key + "=" + kvp.Value + ",";
					}
				}

				strSetClause = strSetClause.Substring(0, (strSetClause.Length - 1));
				// With doNotUpdate the existing single row is left as it is and the method returns
				// 0.
				if (!doNotUpdate)
				{
					retVal = UpdateTable(strTable, strSetClause, strWhere);
				}
			}
			return retVal;
        }

        public List<string> GetTableNames(string commandText)
        {
			// The pattern takes the token right after "from " or "join " only when that token is
			// followed by whitespace and on, join or where; "from Orders where x" yields Orders,
			// while an aliased "from Orders o join" or a name at the very end yields nothing.
			string MatchTableExp = @"(?<=(from|join)\s)(?<Table>[^\s]*)(?=\s(on|join|where))";
			string GroupTableValue = "Table";
			return Matches(commandText, MatchTableExp, GroupTableValue);
        }
		public SqlDbType GetSqlDbType(Type fieldType)
		{
			SqlDbType retVal = SqlDbType.BigInt;

			// Any type not listed below, such as Guid or byte[], falls through to VarChar; double
			// maps to Float because the SQL Server float is eight bytes wide.
			retVal = SqlDbType.VarChar;
			if (fieldType == typeof(string))
				retVal = SqlDbType.VarChar;
			else if (fieldType == typeof(Int16))
				retVal = SqlDbType.SmallInt;
			else if (fieldType == typeof(Int32))
				retVal = SqlDbType.Int;
			else if (fieldType == typeof(Boolean))
				retVal = SqlDbType.Bit;
			else if (fieldType == typeof(Int64))
				retVal = SqlDbType.BigInt;
			else if (fieldType == typeof(System.Decimal))
				retVal = SqlDbType.Decimal;
			else if (fieldType == typeof(double))
				retVal = SqlDbType.Float;
			else if (fieldType == typeof(System.DateTime))
				retVal = SqlDbType.DateTime2;
			else if (fieldType == typeof(System.DBNull))
				retVal = SqlDbType.VarChar;

			return retVal;
        }
        public virtual bool MappingTableName(DataSet dataSet, string commandText)
        {
			List<string> tableName = GetTableNames(commandText);
			// Names are matched to tables by position; with 2 names and 3 tables only the first
			// two tables are renamed, and an empty name leaves its table's name unchanged.
			int length = Math.Min(tableName.Count, dataSet.Tables.Count);

			for (int i = 0; i < length; i++)
			{
				if (!string.IsNullOrEmpty(tableName[i]))
					dataSet.Tables[i].TableName = tableName[i];
			}
			return true;
        }
        private List<string> Matches(string content, string pattern, string group)
        {
			// Case is ignored, so "FROM" and "Join" match the lower-case words in the
			// GetTableNames pattern.
			MatchCollection matches = Regex.Matches(content, pattern, RegexOptions.IgnoreCase);
			List<string> result = new List<string>();

			foreach (Match match in matches)
			{
				if (match != null && match.Groups[group] != null)
				{
					result.Add(match.Groups[group].Value);
				}
			}
			return result;
        }
        /// <summary>
        /// Get the table names in the connected database
        /// </summary>
        /// <returns></returns>
        public List<string> GetDatabaseTableNames()
        {
			List<string> retList = new List<string>();

			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			// For SQL Server the fourth restriction filters TABLE_TYPE to "BASE TABLE", so views
			// are left out; otherwise the unrestricted collection is used.
			DataTable schemaTable = SQLServer ? Connection.GetSchema("Tables", new string[] { null, null, null, "BASE TABLE" }) : Connection.GetSchema("Tables");
			foreach (DataRow row in schemaTable.Rows)
			{
				retList.Add(row["TABLE_NAME"].ToString());
			}
			return retList;
        }

        /// <summary>
        /// Returns the field names of selected database table
        /// </summary>
        /// <param name="tableName"> database table name</param>
        /// <returns>List of strings (fieldnames)</returns>
        public List<string> GetDatabaseFieldNames(string tableName)
        {
			List<string> retList = new List<string>();

			if (Connection == null)
			{
				return retList;
			}

			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			if (SQLServer)
			{
                // Single quotes in the name are doubled, and ORDINAL_POSITION keeps the columns in
                // their defined order.
                string SQL = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='" + tableName?.Replace("'", "''") + 
                    "' ORDER BY ORDINAL_POSITION";
				// This goes through OpenDataTable and Fill, so a failed query usually gives an
				// empty table and therefore an empty list.
				DataTable Cols = OpenDataTable(SQL);
				foreach (DataRow row in Cols.Rows)
				{
					retList.Add(row["COLUMN_NAME"].ToString());
				}
			}
			else
			{
				// The third restriction of the Columns collection is the table name, so only that
				// table's columns are returned.
				DataTable schemaTable = Connection.GetSchema("Columns", new string[] { null, null, tableName });
				foreach (DataRow row in schemaTable.Rows)
				{
					retList.Add(row["COLUMN_NAME"].ToString());
				}
			}

			return retList;
        }

        public DataTable GetTables() { return Connection.GetSchema("Tables"); }
        public DataTable GetViews() { return Connection.GetSchema("Views"); }
		/// <summary>
		/// GetDataTableValues throws on connection or query-building failure, so errors reach the
		/// caller here; each row is mapped through CreateItemFromRow.
		/// </summary>
		public IList<T> CreateListFromDatabaseTable<T>(string strTable, string strFields, string strWhere,
			string strGroup, string strOrder, string strDataTableName)
			where T : new()
		{
			log.SetBookmark();
			ErrorMessage = "";
			DataTable dt = GetDataTableValues(strTable, strFields, strWhere, strGroup, strOrder, strDataTableName);

			List<T> retVal = new List<T>();

			foreach (DataRow row in dt.Rows)
			{
				retVal.Add(CreateItemFromRow<T>(row));
			}

			if (dt.Rows.Count == 0)
			{
				retVal = new List<T>();
			}

			return retVal;
		}

		/// <summary>
		/// The SQL is run through OpenDataTable, so a null table becomes an empty list and a failed
		/// query usually gives an empty table, and therefore also an empty list.
		/// </summary>
		public List<T> CreateListFromDatabaseTable<T>(string strSql)
			where T : new()
		{
			log.SetBookmark();
			ErrorMessage = "";
			DataTable dt = OpenDataTable(strSql);

			List<T> retVal = new List<T>();
			if (dt == null)
			{
				return retVal;
			}

			foreach (DataRow row in dt.Rows)
			{
				retVal.Add(CreateItemFromRow<T>(row));
			}

			return retVal;
		}

		/// <summary>
		/// Only the first row is mapped; no rows gives default(T), which is null for class types.
		/// </summary>
		public T CreateObjectFromDatabaseTable<T>(string strTable, string strFields, string strWhere,
			string strGroup, string strOrder, string strDataTableName)
			where T : new()
		{
			log.SetBookmark();
			ErrorMessage = "";
			DataTable dt = GetDataTableValues(strTable, strFields, strWhere, strGroup, strOrder, strDataTableName);

			if(dt == null || dt.Rows.Count == 0 )
			{
				return default(T);
			}
			return CreateItemFromRow<T>(dt.Rows[0]);
		}

		/// <summary>
		/// Same first-row mapping as the overload above, but from a caller-written query run
		/// through OpenDataTable.
		/// </summary>
		public T CreateObjectFromDatabaseTable<T>(string strSql)
			where T : new()
		{
			log.SetBookmark();
			ErrorMessage = "";
			DataTable dt = OpenDataTable(strSql);

			if (dt == null || dt.Rows.Count == 0)
			{
				return default(T);
			}
			return CreateItemFromRow<T>(dt.Rows[0]);
		}

        /// <summary>
        /// The direction is list to table: one column per property of T, with Nullable unwrapped so
        /// an int? property gives an int column, and null property values stored as DBNull.
        /// </summary>
        public DataTable CreateListFromDataTable<T>(IList<T> data)
        {
			log.SetBookmark();
			ErrorMessage = "";
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));

			DataTable table = new DataTable();

			foreach (PropertyDescriptor prop in properties)
			{
				table.Columns.Add(
					prop.Name,
					Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
			}
			foreach (T item in data)
			{
				DataRow row = table.NewRow();
				foreach (PropertyDescriptor prop in properties)
				{
					row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
				}
				table.Rows.Add(row);
			}
			return table;
        }

        /// <summary>
        /// The object's properties become a one-row table, then a dictionary of SQL value texts
        /// plus a WHERE clause built from keyColumns, and UpdateRecord then inserts, updates, or
        /// deletes and re-inserts.
        /// </summary>
        public int UpdateClassObjectToDatabase<T>(T classObject, IList<string> keyColumns,
            string databaseTable, bool ignoreNonExistingFields = false)
        {
			log.SetBookmark();
			ErrorMessage = "";
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(classObject);
			List<PropertyDescriptor> filteredProperties = new List<PropertyDescriptor>();

			DataTable table = new DataTable();

			List<string> dbFields = new List<string>();
			if (ignoreNonExistingFields)
			{
				// With ignoreNonExistingFields only properties whose names match a database column
				// are kept, which costs an extra schema query.
				dbFields = GetDatabaseFieldNames(databaseTable);
			}

			for (int i = 0; i < properties.Count; i++ )
			{
				PropertyDescriptor prop = properties[i];
				// Properties carrying AttributeDontSave are never turned into columns, so they are
				// not saved.
				if (!prop.Attributes.Contains(new AttributeDontSave()))
				{
					// Because && binds tighter than ||, this reads (ignore and exists) or not
					// ignore: every property is kept when the flag is false.
					if (ignoreNonExistingFields && ((dbFields.Contains(properties[i].Name))) || !ignoreNonExistingFields)
					{
						table.Columns.Add(
						properties[i].Name,
						Nullable.GetUnderlyingType(properties[i].PropertyType) ?? properties[i].PropertyType);
						filteredProperties.Add(prop);
					}
				}
			}

			DataRow row = table.NewRow();
			for (int i = 0; i < table.Columns.Count; i++ )
			{
				// Columns and filteredProperties are added together, so index i in one always
				// matches index i in the other.
				row[table.Columns[i].Caption] = filteredProperties[i].GetValue(classObject) ?? DBNull.Value;
			}

			int retVal = 0;

			Dictionary<string, string> dictFields = new Dictionary<string, string>();
			string Query = "";
			for(int i =0; i < table.Columns.Count; i++ )
			{
				// Null property values are skipped entirely, so they take part in neither the
				// WHERE clause nor the saved fields.
				if (row[i].GetType() != typeof (System.DBNull))
				{
					// The returned text is placed directly into the SQL, both in the WHERE clause
					// and as the saved value.
					string strValue = Parse.ParseToDatabaseString(row[i].ToString(), row[i]);

					string Field = row.Table.Columns[i].ToString();
                    if (keyColumns != null)
                    { 
					    if (keyColumns.Contains(Field))
					    {
						    //Add square brackets in case the field name contains a space 
						    if (Field == "Type" || Field == "Number" || Field == "Status" || Field == "User" || Field == "Group" )
						    {
							    Field = "[" + Field + "]";
						    }
						    Query += string.Format(" AND {0}={1}", Field, strValue);
					    }
                    }
					// AutoID is left out of the saved fields but can still appear in the WHERE
					// clause when it is listed as a key.
					if (Field != "AutoID")
					{
                        if (Field == "RecordDate")
						{
							// A RecordDate whose text is "null" or contains "1900" is replaced
							// with the current time; ChangeDate below follows the same rule.
							if (strValue == "null" || strValue.Contains("1900"))
                            {
                                strValue = Parse.ParseToDatabaseDateAndTime(DateTime.Now);
                            }
                        }
                        if (Field == "ChangeDate")
						{
							if (strValue == "null" || strValue.Contains("1900"))
                            {
                                strValue = Parse.ParseToDatabaseDateAndTime(DateTime.Now);
                            }
                        }
						dictFields.Add(Field, strValue);
					}
				}
			}

			// The first key added a leading " AND ", which is removed: " AND Id=5 AND [Type]='A'"
			// becomes "Id=5 AND [Type]='A'"; with no keys Query stays empty and UpdateRecord
			// inserts.
			if (Query.Length >= 5)
			{
                if (Parse.Left(Query, 5) == " AND ")
                    Query = Query.Substring(5);
			}

			retVal += UpdateRecord(databaseTable, Query, dictFields, false, false);
			return retVal;
        }
        public int UpdateDataRowToDatabase(DataRow classObject, IList<string> keyColumns,
            string databaseTable, bool ignoreNonExistingFields = false)
        {
			log.SetBookmark();
			ErrorMessage = "";
			// Same flow as UpdateClassObjectToDatabase, applied to the properties TypeDescriptor
			// reports for the DataRow object; fewer names are bracketed and keyColumns may be
			// null.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(classObject);
			List<PropertyDescriptor> filteredProperties = new List<PropertyDescriptor>();

			DataTable table = new DataTable();

			List<string> dbFields = new List<string>();
			if (ignoreNonExistingFields)
			{
				dbFields = GetDatabaseFieldNames(databaseTable);
			}

			for (int i = 0; i < properties.Count; i++ )
			{
				PropertyDescriptor prop = properties[i];
				if (!prop.Attributes.Contains(new AttributeDontSave()))
				{
					if (ignoreNonExistingFields && ((dbFields.Contains(properties[i].Name))) || !ignoreNonExistingFields)
					{
						table.Columns.Add(
						properties[i].Name,
						Nullable.GetUnderlyingType(properties[i].PropertyType) ?? properties[i].PropertyType);
						filteredProperties.Add(prop);
					}
				}
			}

			DataRow row = table.NewRow();
			for (int i = 0; i < table.Columns.Count; i++ )
			{
				row[table.Columns[i].Caption] = filteredProperties[i].GetValue(classObject) ?? DBNull.Value;
			}

			int retVal = 0;

			Dictionary<string, string> dictFields = new Dictionary<string, string>();
			string Query = "";
			for(int i =0; i < table.Columns.Count; i++ )
			{
				if (row[i].GetType() != typeof (System.DBNull))
				{
					string strValue = Parse.ParseToDatabaseString(row[i].ToString(), row[i]);

					string Field = row.Table.Columns[i].ToString();
					if (keyColumns != null && keyColumns.Contains(Field))
					{
						//Add square brackets in case the field name contains a space 
						if (Field == "Type" || Field == "Number" || Field == "Status")
						{
							Field = "[" + Field + "]";
						}
						Query += string.Format(" AND {0}={1}", Field, strValue);
					}
					if (Field != "AutoID")
					{
                        if (Field == "RecordDate")
						{
							if (strValue == "null" || strValue.Contains("1900"))
                            {
                                strValue = Parse.ParseToDatabaseDateAndTime(DateTime.Now);
                            }
                        }
                        if (Field == "ChangeDate")
						{
							if (strValue == "null" || strValue.Contains("1900"))
                            {
                                strValue = Parse.ParseToDatabaseDateAndTime(DateTime.Now);
                            }
                        }
						dictFields.Add(Field, strValue);
					}
				}
			}

			if (Query.Length >= 5)
			{
                if (Parse.Left(Query, 5) == " AND ")
                    Query = Query.Substring(5);
			}

			retVal += UpdateRecord(databaseTable, Query, dictFields, false, false);
			return retVal;
        }
		/// <summary>
		/// Update a generic list to database. 
		/// Note! Only supports primitive types
		/// </summary>
		/// <typeparam name="T">The list item type</typeparam>
		/// <param name="list">The list to update</param>
		/// <returns>Number of updated records</returns>
		public int UpdateListToDatabase<T>(IList<T> list, IList<string> keyColumns,
			string databaseTable)
		{
			// A null list saves nothing and returns 0 before the log bookmark is set.
			if (list == null)
			{
				return 0;
			}

			log.SetBookmark();
			ErrorMessage = "";
			// Properties come from the static type T, so members added by derived item types are
			// not saved.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
			List<PropertyDescriptor> filteredProperties = new List<PropertyDescriptor>();

			DataTable table = new DataTable();

			for (int i = 0; i < properties.Count; i++)
			{
				PropertyDescriptor prop = properties[i];
				if (!prop.Attributes.Contains(new AttributeDontSave()))
				{
					table.Columns.Add(
						properties[i].Name,
						Nullable.GetUnderlyingType(properties[i].PropertyType) ?? properties[i].PropertyType);
					filteredProperties.Add(prop);
				}
			}

			foreach (T item in list)
			{
				// A row that fails to fill is silently dropped, and the loop continues with the
				// next item.
				try
				{
					DataRow row = table.NewRow();
					for (int i = 0; i < table.Columns.Count; i++)
					{
						// A null item gives an all-DBNull row, which produces an empty dictionary
						// and an empty Query, so InsertTable returns 0 for it.
						if (item != null)
						{
							row[table.Columns[i].Caption] = filteredProperties[i].GetValue(item) ?? DBNull.Value;
						}
						else
						{
							row[table.Columns[i].Caption] = DBNull.Value;
						}
					}
					table.Rows.Add(row);
				}
				catch (Exception)
				{ }
			}

			int retVal = 0;
			foreach (DataRow row in table.Rows)
			{
				//Generate the dictionary
				Dictionary<string, string> dictFields = new Dictionary<string, string>();
				string Query = "";
				for (int i = 0; i < table.Columns.Count; i++)
				{
					if (row[i].GetType() != typeof(System.DBNull))
					{
						string strValue = Parse.ParseToDatabaseString(row[i].ToString(), row[i]);
						string Field = row.Table.Columns[i].ToString();
						//Add square brackets in case the field name contains a space 
						if (Field == "Public" || Field == "Number" || Field == "Currency" || Field == "Date")
						{
							Field = "[" + Field + "]";
						}
						if (keyColumns.Contains(Field) || keyColumns.Contains(row.Table.Columns[i].ToString()))
						{
							Query += string.Format(" AND {0}={1}", Field, strValue);
						}
						// AutoID is not removed here; InsertTable and UpdateRecord skip that key
						// themselves.
						dictFields.Add(Field, strValue);
					}
				}
				if (Parse.Left(Query, 5) == " AND ")
				{
					Query = Query.Substring(5);
				}
				// Rows without any key value are inserted directly; the others go through
				// UpdateRecord's count-then-insert-or-update logic.
				if (Query != "")
				{
					retVal += UpdateRecord(databaseTable, Query, dictFields, false, false);
				}
				else
				{
					retVal += InsertTable(databaseTable, dictFields);

				}
			}

			return retVal;
		}

        public T CreateItemFromRow<T>(DataRow row) where T : new()
        {
            // The parameterless constructor set by the constraint creates the item, and the column
            // values are then copied onto it.
            T item = new T();
            SetItemFromRow(item, row);
            return item;
        }

        public void SetItemFromRow<T>(T item, DataRow row) where T : new()
        {
			string Field = "";
			// Each column is handled on its own, so a conversion error is logged for that field
			// and the remaining columns are still copied.
			foreach (DataColumn column in row.Table.Columns)
			{
				try
				{
					// GetProperty matches the column name case-sensitively by default, and columns
					// without a matching property are ignored.
					PropertyInfo prop = item.GetType().GetProperty(column.ColumnName);
					// DBNull columns are skipped, so the property keeps whatever value the new
					// object already had.
					if (prop != null && row[column] != DBNull.Value)
					{
						Field = column.ColumnName;
						if (Field == "Transnumbe2r")
						{
							if (IsNullable(prop) && row[column] == null)
							{

								prop = null;
							}

							if (prop.PropertyType != typeof(string))
							{
								if (row[column] == "")
								{
									row[column] = null;
								}
							}
							Convert.ChangeType(
							row[column],
							Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
						}

						object convertedValue = row[column];
						if(prop.PropertyType == typeof(bool))
						{
							convertedValue = Parse.ParseBool(convertedValue.ToString());
						}
						if (prop != null)
						{
							if (row[column] != DBNull.Value)
							{
								// Enum properties are set from the stored number through
								// Enum.ToObject, so a column value of 2 becomes the enum member
								// with value 2.
								if (prop.PropertyType.IsEnum)
								{
									convertedValue = Enum.ToObject(
										Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType, row[column]);
								}
								else if ((Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType) == typeof(bool))
								{
									convertedValue = Parse.ParseBool(convertedValue.ToString());
								}
								else
								{
									// Other types go through Convert.ChangeType to the
									// non-nullable type; a decimal 2.5 written to an int property
									// becomes 2, because that conversion rounds halves to even.
									convertedValue = Convert.ChangeType(
										row[column],
										Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
								}
							}
							prop.SetValue(item, convertedValue, null);
						}
					}
				}
				catch (Exception ex)
				{
					log.Log(ex, "Error in reflection for field " + Field + ". Exception : " + 
						Environment.NewLine + ex.ToString(), Logger.LogLevel.ERROR);
				}
			}
            
		}

        /// <summary>
        /// The overload is chosen at compile time from the argument's static type: a
        /// Nullable&lt;T&gt; argument binds to the overload that returns true, any other argument
        /// to this one, and the value is never inspected.
        /// </summary>
        public static bool IsNullable<T>(T t) { return false; }
        public static bool IsNullable<T>(Nullable<T> t) where T : struct { return true; }

        /// <summary>
        /// Builds parameterized statements for a single row according to its RowState: Modified
        /// gives an UPDATE of the changed columns, Added an INSERT, and Deleted a DELETE keyed on
        /// uniqueKeyColumns; the return value is the number of rows affected, or 0.
        /// </summary>
        public int UpdateRowsToBase(DataTable dataTable, string mainTable, List<string> updateColumns,
            string uniqueKeyColumns)
        {
			string strSQL = "UPDATE " + mainTable + " SET ";
			string strFields = "";
			string strSqlInsert = "INSERT INTO " + mainTable + " (";
			string strValues = " VALUES (";
			string strSqlDelete = "DELETE FROM " + mainTable;
			string strSqlWhere = " WHERE ";
			string labelText = "";

			string strSqlWhereValues = " WHERE ";

			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				return 0;
			}

			// Several rows are saved one at a time: each row is imported into an empty clone,
			// which keeps its RowState and both value versions, and the per-row counts are summed.
			if (dataTable.Rows.Count > 1)
			{
				int rowsNum = 0;
				foreach (DataRow row in dataTable.Rows)
				{
					DataTable singleRowTable = dataTable.Clone();
					singleRowTable.ImportRow(row);
					rowsNum += UpdateRowsToBase(singleRowTable, mainTable, updateColumns, uniqueKeyColumns);
				}
				return rowsNum;
			}

			#region try
			try
			{
				//Fetch the first row in the dataTable; first check if there are any rows 
				DataRow dataRow = dataTable.Rows[0];
				//If the row is unchanged it is no need to update the database 
				if (dataRow.RowState == DataRowState.Unchanged)
				{
					// Unchanged rows need no statement and return 0.
					return 0;
				}

				List<DataColumn> modifiedColumns = new List<DataColumn>();
				List<DataColumn> addedColumns = new List<DataColumn>();
				List<DataColumn> deletedColumns = new List<DataColumn>();

				//Added rows have no original version
				DataRowVersion typeVersion = dataRow.RowState == DataRowState.Added ? DataRowVersion.Current : DataRowVersion.Original;

				//Loop through the datarow content 
				for (int i = 0; i < dataRow.Table.Columns.Count; i++)
				{
					// The runtime type of each value picks the parameter type, and a DBNull value
					// maps to VarChar.
					SqlDbType sqlType = GetSqlDbType(dataRow[i, typeVersion].GetType());
					//Do not add unique identifiers; let the database do that 
					if (sqlType != SqlDbType.UniqueIdentifier)
					{
						string columnName = dataRow.Table.Columns[i].ColumnName;
						string fieldName = "@" + columnName;

						// This column only carries a name and type for building parameters later;
						// it is never added to any table.
						DataColumn column = new DataColumn();
						column.ColumnName = columnName;
						column.DataType = dataRow[i, typeVersion].GetType();

						// Only columns listed in updateColumns, apart from AutoID, are written by
						// an INSERT or an UPDATE.
						if ((columnName != "AutoID") && (updateColumns.Contains(columnName)))
						{
							if (dataRow.RowState == DataRowState.Added)
							{
								strFields = strFields + columnName + ",";
								strValues = strValues + fieldName + ",";
								addedColumns.Add(column);
                                labelText = labelText + columnName + "=" + dataRow[i, DataRowVersion.Current]?.ToString() + ",";
                            }

                            // A column joins the SET list only if its Current value differs from
                            // its Original value by Equals, so Original 5 and Current 5 is
                            // skipped; labelText records lines such as "Qty: 4->5" for the error
                            // log.
                            if ((dataRow.RowState == DataRowState.Modified) && (!(dataRow[i, DataRowVersion.Current].Equals(
								dataRow[i, DataRowVersion.Original]))))
							{
								strSQL = strSQL + columnName + "=" + fieldName + ",";
								modifiedColumns.Add(column);
								labelText = labelText + columnName + ": " +
                                    dataRow[i, DataRowVersion.Original]?.ToString() + "->" +
                                    dataRow[i, DataRowVersion.Current]?.ToString() +
									Environment.NewLine;
							}
						}
						// Keys are matched by wrapping both sides in commas and upper-casing them:
						// "Id,Code" becomes ",ID,CODE," and contains ",CODE,"; names must be
						// separated by commas without spaces.
						if ((dataRow.RowState != DataRowState.Added) && (((("," + uniqueKeyColumns.ToUpper() + ",")).Contains(
							("," + columnName.ToUpper() + ",")))))
						{
							// The first key follows WHERE directly and later ones get AND, for
							// example " WHERE Id=@Id AND Code=@Code".
							if (Parse.Right(strSqlWhere, 7) == " WHERE ")
							{
								strSqlWhere = strSqlWhere + columnName + "=" + fieldName;
							}
							else
							{
								strSqlWhere = strSqlWhere + " AND " + columnName + "=" + fieldName;
							}
							// strSqlWhereValues holds the original key values as plain text for
							// the error log only; its trailing " AND " is trimmed on every pass.
							strSqlWhereValues = strSqlWhereValues + columnName + "=" +
                                dataRow[i, DataRowVersion.Original]?.ToString() + " AND ";
							deletedColumns.Add(column);
						}
					}
					if (Parse.Right(strSqlWhereValues, 5) == " AND ")
					{
						strSqlWhereValues = Parse.LeftBut(strSqlWhereValues, 5);
					}
				}


				// A Modified or Deleted row for which no key column matched is logged and skipped,
				// so no statement without criteria runs for it.
				if ((dataRow.RowState != DataRowState.Added) && (uniqueKeyColumns != ""))
				{
					if ((strSqlWhereValues == "") || (strSqlWhereValues == " WHERE "))
					{
						CommonUtilsCore.GlobalLog.StaticLog.Log("No criteria set for the update with unique columns " + uniqueKeyColumns,
							Logger.LogLevel.ERROR);
						return 0;
					}
				}

				int modifiedNum = 0;
				// An UPDATE runs only when at least one listed column actually changed.
				if ((dataRow.RowState == DataRowState.Modified) && (modifiedColumns.Count > 0))
				{
					if (Parse.Right(strSQL, 1) == ",")
					{
						strSQL = Parse.LeftBut(strSQL, 1);
					}
					strSQL += strSqlWhere;

					SqlCommand updateCommand = new SqlCommand(strSQL, Connection);
					foreach (DataColumn column in modifiedColumns)
					{
						SqlDbType sqlType = GetSqlDbType(column.DataType);

						// Indexing without a version reads the Current value, which is the value
						// written by the SET.
						object dataValue = dataRow[column.ColumnName];
						if (dataValue.GetType() == typeof(System.DBNull))
						{
							dataValue = DBNull.Value;
						}
						updateCommand.Parameters.Add(
							column.ColumnName,
							sqlType).Value = dataValue;
					}
					foreach (DataColumn column in deletedColumns)
					{
						SqlDbType sqlType = GetSqlDbType(column.DataType);
						updateCommand.Parameters.Add(
							column.ColumnName,
							sqlType).Value = dataRow[column.ColumnName] ?? DBNull.Value;
					}
					modifiedNum = updateCommand.ExecuteNonQuery();
				}

				if (dataRow.RowState == DataRowState.Added)
				{
					if (Parse.Right(strFields, 1) == ",")
					{
						strFields = Parse.LeftBut(strFields, 1);
					}
					if (Parse.Right(strValues, 1) == ",")
					{
						strValues = Parse.LeftBut(strValues, 1);
					}
					// Gives text such as "INSERT INTO T (A,B) VALUES (@A,@B)", with one parameter
					// per added column.
					strSqlInsert += strFields + ")" + strValues + ")";
					if (strSqlWhere != " WHERE ")
					{
						strSqlInsert += strSqlWhere;
					}

					SqlCommand insertCommand = new SqlCommand(strSqlInsert, Connection);
					foreach (DataColumn column in addedColumns)
					{
						SqlDbType sqlType = GetSqlDbType(column.DataType);
						object dataValue = dataRow[column.ColumnName];
						if (dataValue.GetType() == typeof(System.DBNull))
						{
							dataValue = DBNull.Value;
						}
						insertCommand.Parameters.Add(column.ColumnName, sqlType).Value = dataValue;
					}

					modifiedNum = insertCommand.ExecuteNonQuery();
				}

				if (dataRow.RowState == DataRowState.Deleted)
				{
					strSqlDelete += strSqlWhere;
					SqlCommand deleteCommand = new SqlCommand(strSqlDelete, Connection);
					foreach (DataColumn column in deletedColumns)
					{
						SqlDbType sqlType = GetSqlDbType(column.DataType);
						// A deleted row can only be read through its Original version, so the key
						// parameters come from there.
						deleteCommand.Parameters.Add(
							column.ColumnName,
							sqlType).Value = dataRow[column.ColumnName, DataRowVersion.Original] ?? DBNull.Value;
					}
					modifiedNum = deleteCommand.ExecuteNonQuery();
				}
				// The count comes from whichever statement ran; it is 0 for a Modified row with no
				// real changes.
				return modifiedNum;
			}
			#endregion
			#region catch
			catch (Exception ex)
			{
				// Every error goes to the global log with the change summary and key values, and
				// returns 0; ErrorMessage is not set here.
				CommonUtilsCore.GlobalLog.StaticLog.Log(ex, ex.Message +
					Environment.NewLine + "Changed fields : " + labelText + strSqlWhereValues, Logger.LogLevel.ERROR);
				return 0;
			}
			#endregion

		}
    }
}
