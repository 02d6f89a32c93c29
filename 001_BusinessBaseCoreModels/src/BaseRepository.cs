/*
 * Builds SQL Server connections per module and runs Dapper reads and writes on them for derived
 * repositories. CreateConnection picks a connection string by module name, and every other method
 * opens and disposes its own connection through it. The update path starts in
 * UpdateChangedToDatabase: it reads an object's properties through TypeDescriptor, picks the
 * columns to write and builds a WHERE clause from key properties. It then hands them to
 * UpdateRecord, which builds a parameterised UPDATE. ErrorMessage is the shared state that reports
 * update failures to callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dapper.Contrib.Extensions;
using DatabaseDefinitionCore;
using Microsoft.Data.SqlClient;
using Dapper;
using Microsoft.Extensions.Configuration;
using CommonUtilsCore;
using System.Data.Common;

namespace BusinessBaseCore.Models
{
    public abstract class BaseRepository
    {
        private readonly IConfigurationRoot _configuration;
        internal IConfiguration Configuration { get; set; }

        protected string CurrentUser { get; set; }

        /// <summary>
        /// UpdateChangedToDatabase clears this at the start of each call, and UpdateRecord sets it
        /// to the exception message when its statement fails, so read it after an update that
        /// returned 0.
        /// </summary>
        public string ErrorMessage { get; set; }

        protected BaseRepository()
        {
        }

        /// <summary>
        /// Returns an unopened SqlConnection, or null if building it throws; the failure is logged
        /// first. Each branch first looks up a named entry in
        /// DatabaseHandler.ConnectionStringDictionary, then falls back to that module's configured
        /// database connection. Callers dispose the result with using.
        /// </summary>
        protected IDbConnection CreateConnection(string module = "")
        {
            string result;
            IDbConnection connection;

            try
            {

                // An empty module and Modules.Total both resolve to the "Total" entry, so callers
                // may pass nothing to reach the main database.
                if (module == "" || module == Modules.Total)
                {
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("Total") ??
                             DatabaseHandler.Databases.TotalBase.Connection.ConnectionString;
                    // A Password key is appended only when the chosen string has no "Password"
                    // text; a string that already carries one is used unchanged.
                    if(!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
                else if (module == Modules.Service)
                {
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("Service") ??
                             DatabaseHandler.Databases.ServiceBase.Connection.ConnectionString;
                    if (!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
                else if (module == Modules.Ledger)
                {
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("Ledger") ??
                             DatabaseHandler.Databases.LedgerBase.Connection.ConnectionString;
                    if (!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
                else if (module == Modules.Fund)
                {
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("Fund") ??
                             DatabaseHandler.Databases.FundBase.Connection.ConnectionString;
                    if (!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
                else if (module == Modules.History)
                {
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("History") ??
                             DatabaseHandler.Databases.HistoryBase.Connection.ConnectionString;
                    if (!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
                else
                {
                    // Any module name not matched above uses the "Default" entry and falls back to
                    // the TotalBase connection, not to a module-specific one.
                    result = DatabaseHandler.ConnectionStringDictionary.GetValueOrDefault<string, string>("Default") ??
                             DatabaseHandler.Databases.TotalBase.Connection.ConnectionString;
                    if (!result.Contains("Password"))
                        result += ";Password=YOUR_DB_PASSWORD;";
                    connection = new SqlConnection(result);
                }
            }
            catch (Exception exception)
            {
                GlobalLog.StaticLog.Log(exception, exception.Message, CommonUtilsCore.Logger.LogLevel.Error, "CreateConnection(" + module + ")");
                connection = null;
            }

            return connection;
        }

        /// <summary>
        /// Builds a SELECT from the pieces and returns the first column of the first row as a
        /// string. For example, strFields "Name", strTable "Customer" and strWhere "ID=5" give
        /// "SELECT Name FROM Customer WHERE ID=5". The pieces are joined as raw text, so any values
        /// inside strWhere must already be SQL literals.
        /// </summary>
        protected string GetFieldValue(string strModule, string strTable, string strFields, string strWhere,
            string strGroup = "", string strOrder = "", string defaultValue = "")
        {
            string strCmd = "";
            string returnValue = defaultValue;

            try
            {
                using IDbConnection connection = CreateConnection(strModule);
                // With fields given but an empty table, no FROM is added, which allows table-less
                // selects such as a bare expression; a null strFields selects every column of
                // strTable.
                if (strFields != null)
                {
                    strCmd = "SELECT " + strFields;
                    if (strTable != null && strTable != "")
                    {
                        strCmd += " FROM " + strTable;
                    }
                }
                else
                {
                    strCmd = "SELECT * FROM " + strTable;
                }

                if (strWhere != null && strWhere != "")
                {
                    strCmd += " WHERE " + strWhere;
                }

                if (strGroup != null && strGroup != "")
                {
                    strCmd += " GROUP BY " + strGroup;
                }

                if (strOrder != null && strOrder != "")
                {
                    strCmd += " ORDER BY " + strOrder;
                }

                // ExecuteScalar yields null when the query returns no rows, and that null replaces
                // defaultValue.
                returnValue = connection.ExecuteScalar<string>(strCmd);
            }
            catch (Exception exception)
            {
                // Failures propagate to the caller rather than being logged here.
                throw exception;
            }

            return returnValue;
        }
        /// <summary>
        /// Runs the complete query text as given and returns the first column of the first row as a
        /// string, or null when there are no rows.
        /// </summary>
        protected string GetFieldValue(string strModule, string strQuery, string strRetField)
        {
            string returnValue;
            try
            {
                using System.Data.IDbConnection connection = CreateConnection(strModule);
                returnValue = connection.ExecuteScalar<string>(strQuery);
            }
            catch (Exception exception)
            {
                throw exception;
            }

            return returnValue;
        }

        protected int UpdateChangedToDatabase<T>(T classObject, string strModule, IList<string> changedColumns,
            string databaseTable, bool ignoreNonExistingFields = false, bool ignoreNullFields = true)
        {
            ErrorMessage = "";

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(classObject);
            List<PropertyDescriptor> pdcc = new List<PropertyDescriptor>();
            DataTable dt = new DataTable();
            IEnumerable<string> names = new List<string>();

            if (ignoreNonExistingFields)
            {
                // When asked, the table's real column names are fetched once so properties without
                // a matching column can be skipped; the comparison is exact, including letter
                // case.
                names = GetDatabaseFieldNames(strModule, databaseTable);
            }

            var tableFields = new Dictionary<string, object>();
            var keyFields = new List<string>();
            string whereCriteria = "";

            for (int i = 0; i < pdc.Count; i++)
            {
                PropertyDescriptor pd = pdc[i];

                // Properties marked AttributeDontSave or Write(false) are never written or used as
                // keys.
                if (pd.Attributes.Contains(new AttributeDontSave()) ||
                    pd.Attributes.Contains(new WriteAttribute(false)))
                {
                    continue;
                }

                if (ignoreNonExistingFields && !names.Contains(pdc[i].Name))
                    continue;

                bool isKeyField = false;
                if (pd.Attributes.Contains(new KeyAttribute()) || pd.Attributes.Contains(new ExplicitKeyAttribute()))
                {
                    isKeyField = true;
                    keyFields.Add(pdc[i].Name);
                }



                bool isValidField = false;
                // Key fields other than AutoID are always kept, so the WHERE parameters exist even
                // when they are not in changedColumns.
                if ((isKeyField && pdc[i].Name != "AutoID") || (changedColumns == null || changedColumns.Contains(pdc[i].Name)))
                {
                    isValidField = true;
                }

                if (!isValidField)
                    continue;

                // The null check fires only for an empty changedColumns list; in that case only
                // key fields are still valid here, so a key whose value is null is dropped.
                if (ignoreNullFields)
                    if ((pdc[i].GetValue(classObject) ?? DBNull.Value) == DBNull.Value &&
                        changedColumns != null &&
                        changedColumns.Count == 0)
                        isValidField = false;

                if (!isValidField)
                    continue;

                var value = (pdc[i].GetValue(classObject) ?? DBNull.Value);
                string fieldName = pdc[i].Name;

                if (isKeyField)
                {
                    // A key whose value is empty or zero is still written into the fields but adds
                    // nothing to the criteria, since it cannot identify a row.
                    if (value.ToString() != "" && value.ToString() != "'0'" && value.ToString() != "0")
                    {
                        // These names are bracketed in the WHERE text, while the parameter keeps
                        // the plain property name, e.g. "[Type]=@Type".
                        if (fieldName == "Type" || fieldName == "Number" || fieldName == "Status" ||
                            fieldName == "User" || fieldName == "Group")
                        {
                            fieldName = "[" + fieldName + "]";
                        }

                        string strValue = value.ToString();
                        if (value.GetType() == typeof(string) || value.GetType() == typeof(DateTime))
                        {
                            strValue = "'" + strValue + "'";
                        }
                        whereCriteria += string.Format(" AND {0}={1}", fieldName, "@" + pdc[i].Name);
                    }
                }

                // Audit dates holding the text "null" or a 1900 value are replaced with the
                // current time in the database date format before saving.
                if (fieldName == "RecordDate" || fieldName == "ChangeDate")
                {
                    if (value.ToString() == "null" || value.ToString().Contains("1900"))
                    {
                        value = Parse.ParseToDatabaseDateAndTime(DateTime.Now);
                    }
                }

                tableFields.Add(pdc[i].Name, value);

            }

            // Each key clause was written with a leading " AND ", so the first one is stripped to
            // leave, for example, "ID=@ID AND [Type]=@Type".
            if (whereCriteria.Length >= 5 && whereCriteria.Left(5) == " AND ")
                whereCriteria = whereCriteria.Substring(5);

            if (whereCriteria == "")
                throw new Exception("Can't update without criteria, please set [Key] or [ExplicitKey] attribute in the class for the update model!");


            return UpdateRecord(strModule, databaseTable, whereCriteria, tableFields, keyFields);
        }

        public int UpdateRecord(string strModule, string databaseTable, string criteria,
            Dictionary<string, object> tableFields, List<string> keyFields)
        {
            var strCmd = "UPDATE " + databaseTable + " SET ";
            var whereString = "";
            var whereKeyString = " WHERE ";


            if (tableFields == null || tableFields.Count == 0)
                return 0;

            try
            {
                List<DataColumn> fields = new List<DataColumn>();
                List<DataColumn> pars = new List<DataColumn>();
                List<DataColumn> whereFields = new List<DataColumn>();
                int reentValues = 0;


                using IDbConnection connection = CreateConnection(strModule);
                DynamicParameters dp = new DynamicParameters();


                foreach (var (key, fieldValue) in tableFields)
                {
                    var fieldName = key;
                    var value = fieldValue;
                    var fieldPar = "@" + fieldName;

                    // Every field, keys included, becomes a parameter so the criteria text can
                    // refer to @Key names; the DbType comes from the value's runtime type, and
                    // DBNull maps to String.
                    dp.Add(fieldName, value, GetDapperDbType(value.GetType()));


                    DataColumn fieldColumn = new DataColumn
                    {
                        ColumnName = fieldName
                    };

                    // AutoID is never placed in the SET list.
                    if (fieldName == "AutoID")
                        continue;
                    // Key fields go only into the WHERE criteria, never into SET, so the row's
                    // identity is not rewritten.
                    if (!keyFields.Contains(fieldName))
                        strCmd += fieldName + "=" + fieldPar + ",";

                    fields.Add(fieldColumn);
                }

                if (strCmd.Right(1) == ",")
                {
                    strCmd = strCmd.LeftBut(1);
                }
                // Trailing " AND " or " WHERE " fragments in caller-supplied criteria are trimmed
                // before the clause is appended.
                if (criteria.Right(5) == " AND ")
                {
                    criteria = criteria.LeftBut(5);
                }

                if (criteria.Right(7) == " WHERE ")
                {
                    criteria = criteria.LeftBut(7);
                }

                strCmd += " WHERE " + criteria;

                reentValues = connection.Execute(strCmd, dp);

                return reentValues;
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                GlobalLog.StaticLog.Log(exception,
                    exception.Message + Environment.NewLine + "Changed fields : " + whereString + whereKeyString,
                    CommonUtilsCore.Logger.LogLevel.Error, "UpdateRecord");
                return 0;
            }
        }

        /// <summary>
        /// Returns the table's column names in their defined order, or an empty list when no
        /// connection could be created. Only the table name is matched, not its schema.
        /// </summary>
        private IEnumerable<string> GetDatabaseFieldNames(string strModule, string tableName)
        {
            IEnumerable<string> names = new List<string>();

            using IDbConnection connection = CreateConnection(strModule);
            if (connection == null)
                return names;
            if (connection.State == ConnectionState.Closed)
                connection.Open();

            var cmdQuery = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS " +
                           "WHERE TABLE_NAME=@TableName ORDER BY ORDINAL_POSITION";

            // The query is buffered, so the names are fully read before the connection is disposed
            // at the end of the method.
            names = connection.Query<string>(cmdQuery, new { TableName = tableName }, null, true);
            return names;
        }

        /// <summary>
        /// Maps a CLR type to a SqlDbType; any type not listed, such as Guid or float, falls back
        /// to VarChar. DateTime maps to Date, which carries no time part.
        /// </summary>
        public SqlDbType GetSqlDbType(Type fieldType)
        {
            SqlDbType dbType = SqlDbType.BigInt;

            dbType = SqlDbType.VarChar;
            if (fieldType == typeof(string))
                dbType = SqlDbType.VarChar;
            else if (fieldType == typeof(short))
                dbType = SqlDbType.SmallInt;
            else if (fieldType == typeof(int))
                dbType = SqlDbType.Int;
            else if (fieldType == typeof(bool))
                dbType = SqlDbType.Bit;
            else if (fieldType == typeof(long))
                dbType = SqlDbType.BigInt;
            else if (fieldType == typeof(decimal))
                dbType = SqlDbType.Decimal;
            else if (fieldType == typeof(double))
                dbType = SqlDbType.Float;
            else if (fieldType == typeof(DateTime))
                dbType = SqlDbType.Date;
            else if (fieldType == typeof(System.DBNull))
                dbType = SqlDbType.VarChar;

            return dbType;
        }

        /// <summary>
        /// Maps a CLR type to a Dapper DbType; any type not listed falls back to String.
        /// UpdateRecord uses this for every parameter.
        /// </summary>
        public DbType GetDapperDbType(Type fieldType)
        {
            DbType dbType = DbType.AnsiString;

            dbType = DbType.String;
            if (fieldType == typeof(string))
                dbType = DbType.String;
            else if (fieldType == typeof(short))
                dbType = DbType.Int16;
            else if (fieldType == typeof(int))
                dbType = DbType.Int32;
            else if (fieldType == typeof(bool))
                dbType = DbType.Boolean;
            else if (fieldType == typeof(long))
                dbType = DbType.Int64;
            else if (fieldType == typeof(decimal))
                dbType = DbType.Decimal;
            else if (fieldType == typeof(double))
                dbType = DbType.Double;
            else if (fieldType == typeof(DateTime))
                dbType = DbType.DateTime;
            else if (fieldType == typeof(DBNull))
                dbType = DbType.String;

            return dbType;
        }

        /// <summary>
        /// Each load and save helper opens its own connection through CreateConnection and disposes
        /// it on return. Dapper opens the closed connection itself and runs the SQL with the given
        /// parameter object. Results are turned into a list before the connection is disposed.
        /// </summary>
        protected async Task<List<T>> LoadDataAsync<T, U>(string strModule, string sql, U parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return (await connection.QueryAsync<T>(sql, parameters)).ToList();
        }
        protected List<T> LoadData<T, U>(string strModule, string sql, U parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return connection.Query<T>(sql, parameters).ToList();
        }

        /// <summary>
        /// Returns the first row mapped to T, or default(T) when the query returns no rows.
        /// </summary>
        protected async Task<T> LoadFirstOrDefaultAsync<T, U>(string strModule, string sql, U parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return await connection.QueryFirstOrDefaultAsync<T>(sql, parameters);
        }
        protected T LoadFirstOrDefault<T, U>(string strModule, string sql, U parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return connection.QueryFirstOrDefault<T>(sql, parameters);
        }

        /// <summary>
        /// Returns the number of rows affected by the statement; the connection stays open until
        /// the awaited execution completes.
        /// </summary>
        protected async Task<int> SaveDataAsync<T>(string strModule, string sql, T parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return await connection.ExecuteAsync(sql, parameters);
        }
        protected int SaveData<T>(string strModule, string sql, T parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return connection.Execute(sql, parameters);
        }
        /// <summary>
        /// Runs the statement through Execute like SaveData and returns the affected row count.
        /// </summary>
        protected int DeleteData<T>(string strModule, string sql, T parameters)
        {
            using IDbConnection connection = CreateConnection(strModule);
            return connection.Execute(sql, parameters);
        }
    }
}
