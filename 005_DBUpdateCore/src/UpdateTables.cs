/*
 * Brings a SQL Server database's tables into line with a list of model DatabaseTable definitions
 * for one module. For each model table, DoUpdateTables runs DoUpdateFields, which creates the
 * table, adds or alters columns and runs SET updates. It then runs DoUpdateIndices, which drops
 * and recreates keys and indexes. Existing tables and views come from DBInfo snapshots taken at
 * construction. Columns are compared as type text built by ModelToAlterSQL and DatabaseToAlterSQL,
 * and only fields and indexes changed after LastRepairDate are touched. SQL errors are collected
 * into returned logs rather than thrown, and an OnProgress handler can stop the run through its
 * out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DBConnectionCore;
using Microsoft.Data.SqlClient;
using CommonUtilsCore;

namespace DBUpdateCore
{
    public class UpdateTables
    {
        private DBInfo databaseInfo = new DBInfo();
        /// <summary>
        /// Snapshot of existing tables, read in the constructor and read again only after
        /// DoUpdateFields creates a table.
        /// </summary>
        private List<DBInfo.TableInfo> databaseTables;
        private List<DBInfo.ViewInfo> databaseViews;
        private string updateModule;
        private List<DatabaseTable> modelTables;
        private DataConnector databaseConnection;
        public DateTime LastRepairDate;
        public bool ShowProgress;
        /// <summary>
        /// Set from the OnProgress handler's out parameter inside UpdateProgress and checked after
        /// every progress report.
        /// </summary>
        private bool breakProgress = false;
        /// <summary>
        /// Built on the first GetTypeName call and reused afterwards.
        /// </summary>
        private Dictionary<SqlDbType, string> dataTypeDictionary;
        /// <summary>
        /// Text of the current step, passed to OnProgress and placed at the head of each logged
        /// error.
        /// </summary>
        private string status = "";
        /// <summary>
        /// DoUpdateTables appends to this without clearing it, so entries from earlier runs stay.
        /// </summary>
        public string ErrorLog { get; set; }
        /// <summary>
        /// Setting the out parameter to true asks the update to stop; percent is -1 for step
        /// messages that carry no percentage.
        /// </summary>
        public delegate void ProgressDelegate(int percent, string status, out bool breakProgress);
        public event ProgressDelegate OnProgress;
        /// <summary>
        /// Reads the table and view lists once here; DoUpdateFields reads the tables again after it
        /// creates one.
        /// </summary>
        private UpdateTables(DataConnector dbConn)
        {
            databaseConnection = dbConn;
            databaseTables = databaseInfo.GetTables(dbConn.Connection);
            databaseViews = databaseInfo.GetViews(dbConn.Connection);
        }
        /// <summary>
        /// Only model tables whose DatabaseName equals module are processed by DoUpdateTables.
        /// </summary>
        public UpdateTables(string module, DataConnector dbConn, List<DatabaseTable> modTables, bool showProgress)
            : this(dbConn)
        {
            databaseConnection = dbConn;
            updateModule = module;
            modelTables = modTables;
            ShowProgress = showProgress;
        }
        /// <summary>
        /// Takes only the database snapshots; the module and the model tables are not set by this
        /// constructor.
        /// </summary>
        public UpdateTables(DataConnector dbConn, string databaseDefinitionXMLFile)
            : this(dbConn)
        {
        }
        
        /// <summary>
        /// Walks the module's model tables in list order, updating fields and then indices for
        /// each, and returns the accumulated ErrorLog.
        /// </summary>
        public string DoUpdateTables(DateTime lastRepairDate)
        {
            this.LastRepairDate=lastRepairDate;
            int percent = 0;
            int count = 0;
            // Reset first, because UpdateProgress leaves the flag unchanged when no handler is
            // attached, so a break from an earlier run would otherwise stop this one.
            breakProgress = false;
            foreach (DatabaseTable databaseTable in modelTables.Where(t => t.DatabaseName == updateModule))
            {
                count++;
                // The percent is truncated: the third table of 12 model tables gives
                // (int)(3/12*100) = 25.
                percent = (int)((float)count / (float)modelTables.Count * 100d);
                breakProgress = UpdateProgress(percent, "Update table " + databaseTable.TableName + ".");
                // A break stops before the current table is touched.
                if (breakProgress) break;
                // Fields are updated before indices so that columns exist before indexes reference
                // them.
                ErrorLog += this.DoUpdateFields(databaseTable);
                ErrorLog += this.DoUpdateIndices(databaseTable);
            }
           
            return ErrorLog;
        }
        /// <summary>
        /// With no handler attached, this returns whatever breakProgress already held.
        /// </summary>
        private bool UpdateProgress(int percent,string progressStatus)
        {
            if (OnProgress!=null) OnProgress(percent, progressStatus,out breakProgress);
            if (breakProgress) return true; 
            return false;
        }
        /// <summary>
        /// Maps SqlDbType to the type words used in comparison text; an unmapped type returns "",
        /// which DatabaseToAlterSQL turns into an exception.
        /// </summary>
        private string GetTypeName(SqlDbType sqlType)
        {
            if (dataTypeDictionary==null)
            {
                dataTypeDictionary = new Dictionary<SqlDbType, string>();
                dataTypeDictionary.Add(SqlDbType.BigInt, "LONG");
                dataTypeDictionary.Add(SqlDbType.Bit, "BOOLEAN");
                dataTypeDictionary.Add(SqlDbType.Char, "CHAR");
                dataTypeDictionary.Add(SqlDbType.Date, "DATE");
                dataTypeDictionary.Add(SqlDbType.DateTime, "DATETIME");
                dataTypeDictionary.Add(SqlDbType.DateTime2, "DATETIME");
                dataTypeDictionary.Add(SqlDbType.Decimal, "DECIMAL");
                dataTypeDictionary.Add(SqlDbType.Float, "FLOAT");
                dataTypeDictionary.Add(SqlDbType.Int, "INT");
                dataTypeDictionary.Add(SqlDbType.VarChar, "VARCHAR");
                dataTypeDictionary.Add(SqlDbType.Text, "NVARCHAR");
                dataTypeDictionary.Add(SqlDbType.NText, "NVARCHAR");
                dataTypeDictionary.Add(SqlDbType.SmallInt, "SMALLINT");
                dataTypeDictionary.Add(SqlDbType.NVarChar, "NVARCHAR");
            }
            if (dataTypeDictionary.ContainsKey(sqlType))
                return dataTypeDictionary[sqlType];
            else
                return "";
        }
        /// <summary>
        /// Changes the type of a column in an in-memory DataTable, not in the database. It returns
        /// false if the column is missing or an exception occurs, and true if the type and length
        /// already match. The replacement column is added last, so the renamed column ends up at
        /// the end of the column order.
        /// </summary>
        private bool ChangeColumnDataType(DataTable table, string columnname, Type newtype,int maxLength)
        {
            if (!table.Columns.Contains(columnname))
                return false;
            DataColumn column = table.Columns[columnname];
            if (column.DataType == newtype && column.MaxLength==maxLength)
                return true;
            try
            {
                // Create new column of the new type
                DataColumn newcolumn = new DataColumn("temperary", newtype);
                if (column.DataType == typeof(string))
                    newcolumn.MaxLength = maxLength;
                table.Columns.Add(newcolumn);
                // Set the values of the new column
                // Transform the old value to the new type String using ToString, all other possibilitys(Convert.ToTYPENAME) would be a pain in the ass with all the types
                // Remember, you could still use an switch for things like DateTime or a few selected month 
                foreach (DataRow row in table.Rows)
                {
                    // Rows whose value can't be converted keep the new column's default value.
                    try
                    {
                        row["temperary"] = Convert.ChangeType(row[columnname], newtype);
                    }
                    catch
                    {

                    }
                }
                table.Columns.Remove(columnname);
                // Rename the temporary column to the correct name
                newcolumn.ColumnName = columnname;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
       }   
        /// <summary>
        /// The table and the field must both be in the snapshot; otherwise Find returns null and
        /// the member access throws.
        /// </summary>
        private bool IsAutoIncrement(string sTable, string sField)
        {
            return databaseTables.Find(t => t.Name == sTable).Fields.Find(f => f.Name == sField).IsAutoNumber;
        }
        /// <summary>
        /// Creates the table if it is missing and then, for each field changed after
        /// LastRepairDate, adds, alters or rebuilds the column and runs its SET statement. It
        /// returns the error text collected along the way, or that text plus a "Process break at"
        /// line if the handler stops it.
        /// </summary>
        private string DoUpdateFields(DatabaseTable modelTable)
        {
            // Column definitions used only for CREATE TABLE.
            List<string> createColumns=new List<string>();
            String strSQLCol,SQLToExecute;
            string appString = "";
            string appColString = "";
            string addColString = "";
            // Applied only when a text column is altered, so that it takes the connection's
            // collation.
            string collateClause = " COLLATE " + databaseConnection.Collation;
            if (databaseConnection.Connection.State == ConnectionState.Closed)
                    databaseConnection.Connection.Open();

            // With no AutoID in the model, CREATE TABLE starts with an identity AutoID. A model
            // AutoID is skipped in the loop below and is instead added by the alter pass once the
            // table exists.
            DatabaseField field = modelTable.TableFields.Find(f => f.FieldName == "AutoID");
            if (field == null)
                createColumns.Add("AutoID int identity(1,1)");
            
            
            
            // Build top Create Table columns
            foreach ( DatabaseField currField in modelTable.TableFields)
            {
                appColString = ModelToAlterSQL(currField);
                if (currField.FieldName != "AutoID") 
                {
                    // Computed columns are declared as "name AS expression" with no type.
                    if (currField.ComputedExpression == "")
                        createColumns.Add(currField.FieldName + " " + appColString);
                    else
                        createColumns.Add(currField.FieldName + " AS " + currField.ComputedExpression);
                }
            }
            // Build attributes of SQL Create Table
            strSQLCol = "(" + string.Join(",", createColumns) + ")";
            // Null when the table is absent from the snapshot; it is read again once created.
            DBInfo.TableInfo databaseTable = databaseTables.Where(t => t.Name == modelTable.TableName).FirstOrDefault();
            bool tableExist = databaseTable != null;
            // A view with the table's name is deleted before the table is created in its place.
            if (!tableExist)
            {
               tableExist = false;
               DBInfo.ViewInfo databaseView = databaseViews.Where(t => t.Name == modelTable.TableName).FirstOrDefault();
               bool viewExists = databaseView!=null;
               if (viewExists)
                    databaseConnection.DeleteView(databaseView.Name);
                // Create table
                if (databaseConnection.SQLServer)
                    SQLToExecute = "CREATE TABLE [dbo].[" + modelTable.TableName + "] " + strSQLCol;
                else
                    SQLToExecute = "CREATE TABLE " + modelTable.TableName + " " + strSQLCol;
                // The create runs only on SQL Server; otherwise tableExist stays false and the
                // alter pass is skipped.
                if (databaseConnection.SQLServer)
                {
                    SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                    status = "Create Table [" + modelTable.TableName + "].";
                    try
                    {
                        breakProgress=UpdateProgress(-1, status);
                        if (breakProgress) return addColString + "Process break at " + status;
                        cmd.ExecuteNonQuery();
                        tableExist = true;
                        // The new table's columns are read, so the alter pass finds them instead of adding them again.
                        databaseTables = databaseInfo.GetTables(databaseConnection.Connection);
                        databaseTable = databaseTables.Find(t => t.Name == modelTable.TableName);
                    }
                    catch (SqlException ex)
                    {
                        // On failure tableExist stays false, so the alter pass is skipped for this
                        // table.
                        addColString += status + System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                    }
                }
            }
            if (tableExist)
            {
                // Alter fields to table
                field = modelTable.TableFields.Find(f => f.FieldName == "AutoID");
                if (field == null)
                {
                    field = new DatabaseField("AutoID","INT IDENTITY(1,1)");
                    modelTable.TableFields.Insert(0, field);
                }
                foreach (DatabaseField currField in modelTable.TableFields)
                {
                    // Both the column change and the SET statement are gated on the field's change
                    // date.
                    if (currField.FieldChanged > this.LastRepairDate)
                    {
                    DBInfo.FieldInfo databaseField = new DBInfo.FieldInfo();
                    // Looks the field up in the current snapshot; null means the column has to be
                    // added.
                    if ( databaseTables.Where(t => t.Name == modelTable.TableName).FirstOrDefault() != null)
                              databaseField = databaseTables.Find(t => t.Name == modelTable.TableName).Fields.Find(f => f.Name == currField.FieldName);
                    else
                        databaseField = null;

                    if (databaseField == null)
                    {
                        // Field doesn't Exist
                        appColString = ModelToAlterSQL(currField);

                        if (databaseConnection.SQLServer)
                        {
                            if (currField.ComputedExpression == "")
                                SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] Add " + appString + "[" + currField.FieldName + "] " + appColString;
                            else
                                SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] Add " + appString + "[" + currField.FieldName + "] AS " + currField.ComputedExpression;
                            SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                            status = "Create Field [" + modelTable.TableName + "].[" + currField.FieldName + "]";
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return addColString+"Process break at "+status;
                                if (cmd.Connection.State == ConnectionState.Closed)
                                    cmd.Connection.Open();
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                // Errors with this ErrorCode are not logged.
                                if (ex.ErrorCode != -2147217900)
                                    addColString += status + System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                            }
                        }
                    }
                    else
                    {
                        string databaseFieldTypeName = "";
                        string indexName;
                        databaseFieldTypeName = this.DatabaseToAlterSQL(databaseField);
                        appColString = ModelToAlterSQL(currField);
                        string databaseCollation = databaseField.Collation;

                        // Check datatype and size for changes
                        status = "Checking Field [" + modelTable.TableName + "].[" + currField.FieldName + "]";
                        breakProgress = UpdateProgress(-1, status);
                        if (breakProgress) return addColString + "Process break at " + status;

                        // The database side gains " NOT NULL" only when the model wants it and the
                        // column is already non-nullable. So a nullable column under a NotNullable
                        // model field mismatches and is altered, while the reverse compares equal.
                        // Text fields are also altered when the column's collation differs from
                        // the connection's.
                        if (databaseFieldTypeName + (currField.NotNullable && databaseField.Nullable == "NO" ? " NOT NULL" : "") != appColString || (databaseCollation != databaseConnection.Collation  && (currField.FieldType==DBFieldType.Text)))
                        {
                            // Check if field is in an index and must be dropped first
                            foreach (DBInfo.IndexInfo currIndex in databaseTable.Indexes)
                            {
                                if (currIndex.Fields.Contains(currField.FieldName))
                                {
                                    if (currIndex.Primary)
                                    {
                                        SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] DROP CONSTRAINT " + currIndex.Name;
                                    }
                                    else
                                    {
                                        SQLToExecute = "DROP INDEX " + currIndex.Name + " ON [" + modelTable.TableName + "]";
                                    }
                                    if (databaseConnection.SQLServer)
                                    {
                                        SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                                        status = "Dropping Index [" + modelTable.TableName + "].[" + currIndex.Name + "]";
                                        try
                                        {
                                            breakProgress = UpdateProgress(-1, status);
                                            if (breakProgress) return addColString + "Process break at " + status;
                                            cmd.ExecuteNonQuery();
                                        }
                                        catch (SqlException ex)
                                        {
                                            addColString += status + System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                                        }
                                    }
                                }
                            }
                            // Do Changes
                            indexName = "";
                            // AutoID and computed columns are rebuilt with DROP COLUMN and then
                            // ADD, because ALTER COLUMN cannot change identity or computed columns
                            // in SQL Server.
                            if (currField.FieldName == "AutoID")
                            {
                                indexName = "ALTER TABLE [" + modelTable.TableName + "] DROP COLUMN [" + currField.FieldName + "]";
                                SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] ADD [" + currField.FieldName + "] INT IDENTITY(1,1)";
                            }
                            else
                            {
                                if (currField.ComputedExpression == "")
                                {
                                    // The collation clause is added only for text columns,
                                    // matching the check above, and goes before NOT NULL.
                                    SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] ALTER COLUMN [" + currField.FieldName + "] " + (currField.FieldType == DBFieldType.Text ? appColString.Replace(" NOT NULL", "") + collateClause + (currField.NotNullable ? " NOT NULL" : "") : appColString);
                                }
                                else
                                {
                                    indexName = "ALTER TABLE [" + modelTable.TableName + "] DROP COLUMN [" + currField.FieldName + "]";
                                    SQLToExecute = "ALTER TABLE [" + modelTable.TableName + "] ADD [" + currField.FieldName + "] AS " + currField.ComputedExpression;
                                }
                            }
                            // Change to databse
                            if (databaseConnection.SQLServer)
                            {
                                SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                                status = "Changing Field [" + modelTable.TableName + "].[" + currField.FieldName + "] from "+databaseFieldTypeName+" to "+appColString;
                                try
                                {
                                    breakProgress = UpdateProgress(-1, status);
                                    if (breakProgress) return  addColString +"Process break at " + status;
                                    if (cmd.Connection.State == ConnectionState.Closed)
                                        cmd.Connection.Open();
                                    // When indexName holds a DROP COLUMN statement, it runs on the
                                    // same command first and the ADD statement follows.
                                    if (!string.IsNullOrEmpty(indexName))
                                    {
                                        cmd.CommandText = indexName;
                                        cmd.ExecuteNonQuery();
                                        cmd.CommandText = SQLToExecute;
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                                catch (SqlException ex)
                                {
                                    addColString += status+System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                                }
                            }
                        }
                    }
                    // The SET statement is inserted as raw SQL and updates every row of the table,
                    // since there is no WHERE clause.
                    if (currField.SetStatement != "")
                    {
                        // Do Set statement
                        SQLToExecute = "UPDATE [" + modelTable.TableName + "] SET [" + currField.FieldName + "]=" + currField.SetStatement;
                        if (databaseConnection.SQLServer)
                        {
                            SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                            status = "Set Field [" + modelTable.TableName + "].[" + currField.FieldName + "] to statement "+currField.SetStatement;
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return addColString + "Process break at " + status;
                                if (cmd.Connection.State == ConnectionState.Closed)
                                    cmd.Connection.Open();
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                addColString += status + System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                            }
                        }
                    }
                }
            }
                // End (done in foreach loop above) Alter fields to table
                breakProgress=UpdateProgress(-1, "");
            }
            return addColString;
        }
        /// <summary>
        /// For each model index changed after LastRepairDate, checks sys.indexes for a matching
        /// index and, if none matches, drops and recreates it. Model fields use '+' or ';' as
        /// separators, with included columns in parentheses. Returns the collected error text.
        /// </summary>
        private string DoUpdateIndices(DatabaseTable databaseTable)
        {
            String SQLToExecute = "",strSQLKey="";
            bool tableNeedsKey=true;
            string appString = "";
            string IndexFields = "";
            string IndexIncluded = "";
            string iPrimary;


            if (databaseConnection.Connection.State == ConnectionState.Closed)
                    databaseConnection.Connection.Open();

            // Add the AutoID index manually
            DatabaseField autoIDField = databaseTable.TableFields.Find(f => f.FieldName == "AutoID");
            // AutoID becomes the primary key when the model has no primary index; otherwise it
            // only gets a unique index. The entry is appended to the model's own TableIndices
            // list.
            if (autoIDField != null)
            {
                DBIndexAttribute primaryAttribute;
                DatabaseIndex tableIndex = databaseTable.TableIndices.Find(f => f.Primary == true);
                if (tableIndex == null)
                    primaryAttribute = DBIndexAttribute.Primary | DBIndexAttribute.Unique;
                else
                    primaryAttribute = DBIndexAttribute.Unique;
                DatabaseIndex autoIDIndex = new DatabaseIndex("AutoID", primaryAttribute, new DateTime().ToString("yyyyMMdd"));
                databaseTable.TableIndices.Add(autoIDIndex);
            }

            foreach (DatabaseIndex databaseIndex in databaseTable.TableIndices)
            {
                if (databaseIndex.IndexChanged > this.LastRepairDate)
                {
                    bool indexExist=true;
                    strSQLKey = "";
                    // Example with IndexFields "Name+Code+(Amount)": the index name becomes
                    // "NameCodeAmount" and the key first becomes "[Name],[Code],[(Amount)]".
                    IndexFields = databaseIndex.IndexFields.Replace("+", "");
                    IndexFields = IndexFields.Replace(";", "");
                    IndexFields = IndexFields.Replace("(", "");
                    IndexFields = IndexFields.Replace(")", "");
                    strSQLKey = "[" + databaseIndex.IndexFields.Replace("+", "],[") + "]";
                    strSQLKey = strSQLKey.Replace(";", "],[");
                    IndexIncluded = "";
                    // Continuing the example, the text after "(" is cut at ")" to give "Amount",
                    // which becomes " INCLUDE ([Amount])". The key is cut before "],[(" to give
                    // "[Name],[Code]".
                    if (databaseIndex.IndexFields.IndexOf("(") > 0)
                    {
                        IndexIncluded = databaseIndex.IndexFields.Substring(databaseIndex.IndexFields.IndexOf("(") + 1);
                        if (IndexIncluded.IndexOf(")") > 0)
                            IndexIncluded = Parse.Left(IndexIncluded, IndexIncluded.IndexOf(")"));
                        if (IndexIncluded.IndexOf(",") > 0)
                            IndexIncluded = Parse.Left(IndexIncluded, IndexIncluded.IndexOf(","));
                        IndexIncluded = "[" + IndexIncluded.Replace("+", "],[") + "]";
                        if (IndexIncluded != "")
                        {
                            IndexIncluded = " INCLUDE (" + IndexIncluded + ")";
                        }
                        if (strSQLKey.IndexOf("],[(") > 0)
                            strSQLKey = Parse.Left(strSQLKey, strSQLKey.IndexOf("],[(")+1);
                    }

                    // Check if index exists or exists with different attributes
                    indexExist=true;
                    // A primary key is looked up by the name PK_ plus the table name; any other
                    // index is looked up by its joined field name.
                    iPrimary = databaseIndex.Primary ? "PK_" + databaseTable.TableName : IndexFields;
                    SQLToExecute = "SELECT ind.name As index_name,ind.index_id,t.name As table_name,ind.is_unique,ind.is_primary_key,ind.type,ind.type_desc " +
                        "FROM sys.indexes ind " +
                        "INNER JOIN sys.tables t ON ind.object_id = t.object_id " +
                        "WHERE (1=1) AND t.name='" + databaseTable.TableName.Replace("'", "''") + "' AND ind.name='" + iPrimary.Replace("'", "''") + "'";
                    DataTable dataTableIndexExists=databaseConnection.OpenDataTable(SQLToExecute);
                    if (dataTableIndexExists!=null)
                    {
                        foreach (DataRow rowIndexExists in dataTableIndexExists.Rows)
                        {
                            bool indexIsPrimary=(rowIndexExists["is_primary_key"].ToString()=="1" || rowIndexExists["is_primary_key"].ToString().ToUpper()=="TRUE");
                            bool indexIsUnique = (rowIndexExists["is_unique"].ToString() == "1" || rowIndexExists["is_unique"].ToString().ToUpper() == "TRUE");
                            bool indexIsClustered = (rowIndexExists["type"].ToString() == "1");
                            string indexName=rowIndexExists["index_name"].ToString();
                            // indexExist is cleared only when a found index matches by name and
                            // has the same primary, unique and clustered flags (type 1 in
                            // sys.indexes is clustered). A primary key also counts by name when
                            // its fields are AutoID, Transnumber or ShortCode. True therefore
                            // means the index must be rebuilt.
                            if (((indexName == IndexFields && !indexIsPrimary) 
                                || (indexName == "PK_" + databaseTable.TableName && indexIsPrimary && (indexName == IndexFields || IndexFields=="AutoID" || IndexFields=="Transnumber" || IndexFields=="ShortCode")))
                                && (indexIsPrimary == databaseIndex.Primary && indexIsUnique == databaseIndex.Unique) && indexIsClustered == databaseIndex.Clustered)
                                    indexExist=false;
                        }                      
                    }
                    if (indexExist)
                    {
                        // Drop existing index
                        if (databaseIndex.Primary)
                        {
                            SQLToExecute = "ALTER TABLE [" + databaseTable.TableName + "] DROP CONSTRAINT [PK_" + databaseTable.TableName + "]";
                        }
                        else
                        {
                            SQLToExecute = "DROP INDEX [" + IndexFields + "] ON [" + databaseTable.TableName + "]";
                        }
                        if (databaseConnection.SQLServer)
                        {
                            SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                            status = "DROP INDEX [" + databaseTable.TableName + "].[" + IndexFields + "] with syntax " + SQLToExecute;
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return appString + "Process break at " + status;
                                if (cmd.Connection.State == ConnectionState.Closed)
                                    cmd.Connection.Open();
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                // Drop failures that only mean the index or constraint could not
                                // be dropped are not logged, so a first-time create proceeds
                                // quietly.
                                if (ex.ErrorCode != -2147217900 && !ex.Message.Contains("Cannot drop the index") && !ex.Message.Contains("Could not drop constraint"))
                                    appString += status + System.Environment.NewLine+ex.Message + Environment.NewLine +"SQL:" + SQLToExecute+Environment.NewLine+Environment.NewLine;
                            }
                        }

                        // Key columns are made NOT NULL before the constraint is added, as SQL
                        // Server requires for primary key columns.
                        if (databaseIndex.Primary)
                        {
                            string[] indexSplit;
                            if (databaseIndex.IndexFields.Contains("+"))
                                indexSplit = databaseIndex.IndexFields.Split('+', StringSplitOptions.None);
                            else
                                indexSplit = databaseIndex.IndexFields.Split(';', StringSplitOptions.None);
                            string s=SetNotNullable(databaseTable.TableName, indexSplit);
                            // Produces, for example, "ALTER TABLE [Orders] ADD CONSTRAINT
                            // [PK_Orders] PRIMARY KEY CLUSTERED ([AutoID]) WITH (ALLOW_PAGE_LOCKS
                            // = OFF)".
                            SQLToExecute = "ALTER TABLE [" + databaseTable.TableName + "] ADD CONSTRAINT [PK_" + databaseTable.TableName + "] PRIMARY KEY " + (databaseIndex.Clustered ? "CLUSTERED" : "NONCLUSTERED") + " (" + strSQLKey + ")" + IndexIncluded+" WITH (ALLOW_PAGE_LOCKS = OFF)";
                        }
                        else
                        {
                            // Continuing the example, this gives "CREATE UNIQUE  INDEX
                            // [NameCodeAmount] ON [T] ([Name],[Code]) INCLUDE ([Amount])" for a
                            // unique non-clustered index.
                            SQLToExecute = "CREATE " + (databaseIndex.Unique ? "UNIQUE " : "") + (databaseIndex.Clustered ? "CLUSTERED" : "") + " INDEX [" + IndexFields + "] ON [" + databaseTable.TableName + "] (" + strSQLKey + ")" + ((databaseIndex.Primary && tableNeedsKey) ? " WITH PRIMARY" : "") + IndexIncluded;
                        }

                        if (databaseConnection.SQLServer)
                        {
                            SqlCommand cmd = new SqlCommand(SQLToExecute, databaseConnection.Connection);
                            status = "Create Index [" + databaseTable.TableName + "].[" + IndexFields + "] with syntax " + SQLToExecute;
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return appString + "Process break at " + status;
                                if (cmd.Connection.State == ConnectionState.Closed)
                                    cmd.Connection.Open();
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                if (ex.ErrorCode != -2147217900)
                                    appString += status + System.Environment.NewLine + ex.Message + Environment.NewLine + "SQL:" + SQLToExecute + Environment.NewLine + Environment.NewLine;
                            }
                        }
                    }
                }
            }
            return appString;
        }
        /// <summary>
        /// For each named column that is still nullable, issues ALTER COLUMN with its current type
        /// plus NOT NULL, reading the type from syscolumns. Returns "" when the connection is not
        /// SQL Server; otherwise returns failure text.
        /// </summary>
        private string SetNotNullable(string databaseTableName,string[] indexFields)
        {
            string returnString = "";
            string currSQLType = "";
            List<string> sqlExec = new List<string>();

            if (!databaseConnection.SQLServer) 
                return "";

            // Brackets are stripped because the name is compared with sysobjects.name and then
            // re-bracketed in the ALTER statement.
            databaseTableName=databaseTableName.Replace("[","");
            databaseTableName=databaseTableName.Replace("]","");

            // Check table columns and set to not nullable if index
            for (int c = 0; c < indexFields.Length; c++)
            {
                using (SqlDataReader dr = databaseConnection.OpenDataReader("SELECT sc.name,sc.isnullable,st.name systype,sc.length,sc.collation,sc.prec,sc.scale FROM syscolumns sc LEFT JOIN systypes st ON sc.xtype=st.xtype WHERE sc.name = '" + indexFields[c].Replace("'", "''") + "' AND id = (SELECT id FROM sysobjects so WHERE so.name='" + databaseTableName.Replace("'", "''") + "')"))
                {
                    // A name that matches no column reads no row and adds no statement.
                    if (dr.Read())
                    {
                        // Check fields for changes
                        string newSQLType;
                        // Only a stored isnullable of "0" counts as not nullable; a column already
                        // NOT NULL is left alone.
                        bool isNullable = (dr["isnullable"] != null && dr["isnullable"].ToString()!="0") ? true : false;
                        if (isNullable)
                        {
                            currSQLType = dr["systype"].ToString();
                            // Only types with a collation keep their length; syscolumns gives bytes, so
                            // nvarchar's is halved. Example: nvarchar of length 80 becomes nvarchar(40) NOT NULL.
                            if (dr["collation"] != null && dr["collation"] != DBNull.Value)
                            {
                                if (currSQLType == "varchar" || currSQLType == "nvarchar" || currSQLType == "string" || currSQLType == "text")
                                    currSQLType += "(" + (currSQLType == "nvarchar" ? Convert.ToInt32(dr["length"]) / 2 : Convert.ToInt32(dr["length"])) + ")";
                            }
                            else if (currSQLType == "decimal")
                            {
                                // Decimal keeps its stored precision and scale, for example
                                // decimal(20,8); types without a collation other than decimal,
                                // such as int, keep just the type name.
                                currSQLType += "(" + dr["prec"].ToString() + "," + dr["scale"].ToString() + ")";
                            }
                            currSQLType += " NOT NULL";
                            newSQLType = "ALTER TABLE [" + databaseTableName + "] ALTER COLUMN [" + indexFields[c] + "] " + currSQLType;
                            sqlExec.Add(newSQLType);
                        }
                    }
                }
                // Do changes
                foreach (string currSQLCmd in sqlExec)
                {
                    if (databaseConnection.SQLServer)
                    {// Alter Field
                        using (SqlCommand cmd = new SqlCommand(currSQLCmd, databaseConnection.Connection))
                        {
                            status = "Set to not nullable [" + databaseTableName + "].[" + indexFields[c] + "]";
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return returnString + "Process break at " + status;
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                returnString += "Failed to set column " + indexFields[c] + " to NOT NULL" + Environment.NewLine + ex.Message;
                            }
                        }
                    }
                    else
                    {
                        using (SqlCommand cmd = new SqlCommand(currSQLCmd, databaseConnection.Connection))
                        {
                            status = "Set to not nullable [" + databaseTableName + "].[" + indexFields[c] + "]";
                            try
                            {
                                breakProgress = UpdateProgress(-1, status);
                                if (breakProgress) return returnString + "Process break at " + status;
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                returnString += "Failed to set column " + indexFields[c] + " to NOT NULL" + Environment.NewLine + ex.Message;
                            }
                        }
                    }
                }
            }
            return returnString;
        }
        
        /// <summary>
        /// Builds the model column's type text for CREATE, ALTER and comparison. Text of size 50
        /// with NotNullable gives "NVARCHAR(50) NOT NULL". Text of size -1 or Memo gives
        /// "NVARCHAR(MAX)". Decimal always gives "DECIMAL(20,8)". An Identity type or the name
        /// AutoID gives "INT IDENTITY NOT NULL". Types not listed give no type word.
        /// </summary>
        private string ModelToAlterSQL(DatabaseField currField)
        {
            string typeOfIndex = "";
            string stringSize = "";
            string NOTNULL = "";

            if (currField.NotNullable)
                NOTNULL = " NOT NULL";
            if (currField.FieldType == DBFieldType.Text)
                typeOfIndex = "NVARCHAR";
            else if (currField.FieldType == DBFieldType.DateTime)
                typeOfIndex = "DATETIME";
            else if (currField.FieldType == DBFieldType.Identity || currField.FieldName=="AutoID")
                typeOfIndex = "INT IDENTITY NOT NULL";
            else if (currField.FieldType == DBFieldType.Integer)
                typeOfIndex = "SMALLINT";
            else if (currField.FieldType == DBFieldType.Boolean)
                typeOfIndex = "BIT";
            else if (currField.FieldType == DBFieldType.Long)
                typeOfIndex = "INT";
            else if (currField.FieldType == DBFieldType.Float)
                typeOfIndex = "FLOAT";
            else if (currField.FieldType == DBFieldType.Decimal)
            {
                typeOfIndex = "DECIMAL";
                stringSize = "(20,8)";
            }

            // Memo is handled here rather than in the chain above, and Text sizes come from
            // FieldSize.
            if (currField.FieldType == DBFieldType.Memo || currField.FieldType == DBFieldType.Text)
            {
                typeOfIndex = "NVARCHAR";
                if ((currField.FieldType == DBFieldType.Memo || (currField.FieldSize == -1)))
                    stringSize = "(MAX)";
                else
                    stringSize = "(" + currField.FieldSize.ToString() + ")";
            }

            return typeOfIndex + stringSize + NOTNULL;
        }
        /// <summary>
        /// Builds the type text of an existing column in the same form as ModelToAlterSQL so that
        /// the two can be compared as strings. An auto-number column returns the same identity
        /// text, and a decimal column with precision 20 and scale 8 gives "DECIMAL(20,8)". An
        /// unmapped type throws InvalidOperationException, which DoUpdateFields does not catch.
        /// </summary>
        private string DatabaseToAlterSQL(DBInfo.FieldInfo databaseField)
        {
            if (databaseField.IsAutoNumber)
                return "INT IDENTITY NOT NULL";
            string sqlType = GetTypeName(databaseField.DataType);
            if (sqlType == "")
            {
                string message = string.Format("Unhandled field type {0} for field {1}!",databaseField.DataType, databaseField.Name);
                throw new InvalidOperationException(message);
            }
            string sqlSize = "";
            if (databaseField.Size > 0)
            {
                sqlSize = "(" + databaseField.Size.ToString() + ")";
                if (databaseField.Size == -1)
                    sqlSize = "(MAX)";
            }
            // Decimal replaces any size with the stored precision and scale.
            if (databaseField.DataType == SqlDbType.Decimal)
                sqlSize = "(" + databaseField.Precision + "," + databaseField.Scale + ")";
            return sqlType + sqlSize;
        }
    }
}
