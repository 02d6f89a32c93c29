/*
 * Reads SQL Server schema metadata through the ADO.NET GetSchema collections and builds an
 * in-memory model of base tables, with their columns and indexes, plus a list of view names.
 * GetTables walks the "Tables" collection and keeps rows whose TABLE_TYPE is BASE TABLE. For each
 * kept row it calls AddFields and then AddIndexes, which fill the Fields and Indexes lists of that
 * same TableInfo. Index flags come from a parameterized query on sys.indexes run over the same
 * connection, which must already be open.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DBUpdateCore
{
    public class DBInfo
    {
        public DBInfo()
        {
        }

        /// <summary>
        /// Name, Fields and Indexes are filled by GetTables, AddFields and AddIndexes. ToString
        /// reads Fields.Count, so AddFields must have run first.
        /// </summary>
        public class TableInfo
        {
            public string Name { get; set; }
            public List<FieldInfo> Fields { get; set; }
            public List<string> IndexFields { get; set; }
            public List<IndexInfo> Indexes { get; set; }
            public override string ToString()
            {
                return Name + " (" + Fields.Count.ToString() + " fields)";
            }
        }

        /// <summary>
        /// Fields lists column names in the order the IndexColumns rows give them. Primary,
        /// Clustered and Unique stay false when no flag row is found.
        /// </summary>
        public class IndexInfo
        {
            public string Name { get; set; }
            public List<string> Fields { get; set; }
            public bool Primary { get; set; }
            public bool Clustered { get; set; }
            public bool Unique { get; set; }
        }

        public class FieldInfo
        {
            public string Name { get; set; }
            public SqlDbType DataType { get; set; }
            /// <summary>
            /// Holds the IS_NULLABLE text exactly as the schema returns it, not a bool.
            /// </summary>
            public string Nullable { get; set; }
            public int Size { get; set; }
            public int Precision { get; set; }
            public int Scale { get; set; }
            public int Flags { get; set; }
            public string Collation { get; set; }
            /// <summary>
            /// AddFields sets this to true for every column that maps to BigInt.
            /// </summary>
            public bool IsAutoNumber { get; set; }

            public override string ToString()
            {
                var str = DataType.ToString();
                // Only these three types get a size suffix. For example, a VarChar of size 50
                // named Code, not nullable, prints as "Code - VarChar(50), NO COLLATION x", where
                // x is its collation.
                if (DataType == SqlDbType.Char || DataType == SqlDbType.VarChar ||
                    DataType == SqlDbType.NText)
                {
                    str += $"({Size})";
                }
                return string.Format("{0} - {1}, {2} COLLATION {3}", Name, str, Nullable, Collation);
            }
        }

        public List<TableInfo> GetTables(SqlConnection dbConn)
        {
            List<TableInfo> tables = new List<TableInfo>();
            
            // This call sits outside the try, so its exceptions reach the caller. The "Tables"
            // collection lists views too, and the TABLE_TYPE check drops them.
            DataTable sch = dbConn.GetSchema("Tables");
            try
            {
                foreach (DataRow table in sch.Rows)
                {
                    var strTable = table["TABLE_TYPE"].ToString();
                    if ((strTable != null) && (strTable == "BASE TABLE"))
                    {
                        TableInfo tableInfo = new TableInfo();
                        tableInfo.Name = table["TABLE_NAME"].ToString();
                        AddFields(dbConn, tableInfo);
                        AddIndexes(dbConn, tableInfo);

                        tables.Add(tableInfo);

                    }
                }

            }
            catch(Exception ex)
            {
                // An exception stops the loop at the failing table and is only printed. The tables
                // gathered up to that point are still returned.
                Console.WriteLine(ex.Message);
            }
            return tables;
        }

        public class ViewInfo
        {
            public string Name { get; set; }
            /// <summary>
            /// GetViews leaves SQL unset and fills only Name.
            /// </summary>
            public string SQL { get; set; }
        }

        public List<ViewInfo> GetViews(SqlConnection dbConn)
        {
            List<ViewInfo> views = new List<ViewInfo>();

            DataTable sch = dbConn.GetSchema("Views");
            foreach (DataRow view in sch.Rows)
            {
                ViewInfo vInfo = new ViewInfo();
                vInfo.Name = view["TABLE_NAME"].ToString();
                views.Add(vInfo);
            }
            return views;
        }



        private static void AddIndexes(SqlConnection dbConn, TableInfo info)
        {

            // Null slots leave catalog, schema and index name unrestricted, and slot 2 filters by
            // table name.
            string[] restrictions = new string[4];
            restrictions[2] = info.Name;

            using (DataTable sch = dbConn.GetSchema("IndexColumns", restrictions))
            {
                // Rows are grouped by consecutive INDEX_NAME, so this assumes the rows of one
                // index arrive together. For example, rows (PK_A, Id), (IX_B, Name), (IX_B, Date)
                // yield PK_A [Id] and IX_B [Name, Date].
                string strName = string.Empty;
                IndexInfo indexInfo = null;
                info.Indexes = new List<IndexInfo>();

                foreach (DataRow index in sch.Rows)
                {
                    bool newIndex = false;

                    string sName = index["INDEX_NAME"].ToString();
                    if (strName != sName)
                    {
                        indexInfo = new IndexInfo();
                        indexInfo.Name = sName;
                        newIndex = true;

                        // Runs once per index, matching on both table name and index name, to read
                        // flags that the IndexColumns collection does not carry.
                        var cmdSQL = "SELECT SCHEMA_NAME(o.schema_id) AS schemaname,o.name AS tablename,i.name AS indexname,i.is_primary_key,i.is_unique_constraint,i.is_unique,i.type_desc FROM sys.indexes i INNER JOIN sys.objects o ON i.object_id = o.object_id WHERE o.name = @tableName AND i.name = @indexName";

                        SqlCommand cmd = new SqlCommand(cmdSQL);
                        cmd.Connection = dbConn;
                        cmd.Parameters.AddWithValue("@tableName", (object)info.Name ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@indexName", (object)sName ?? DBNull.Value);
                        using (SqlDataReader oReader = cmd.ExecuteReader())
                        {
                            // Only the first matching row is used. With no row, all three flags
                            // keep their default of false.
                            if (oReader.Read())
                            {
                                // SqlDataReader looks up names case-insensitively if an exact
                                // match fails, so "IS_PRIMARY_KEY" finds the is_primary_key
                                // column.
                                indexInfo.Primary = Convert.ToBoolean(oReader["IS_PRIMARY_KEY"]);
                                // This is an exact match, so "NONCLUSTERED" and other type_desc
                                // values leave Clustered false.
                                indexInfo.Clustered = oReader["type_desc"].ToString().Equals("CLUSTERED");
                                indexInfo.Unique = Convert.ToBoolean(oReader["IS_UNIQUE"]);
                            }
                            // The reader is closed before the next index's command runs on the
                            // same connection.
                            oReader.Close();
                        }
                        indexInfo.Fields = new List<string>();
                        strName = sName;
                    }
                    indexInfo.Fields.Add(index["COLUMN_NAME"].ToString());
                    // The new index is added once, on its first row. Later rows extend the same
                    // object through the indexInfo reference.
                    if (newIndex)
                    {
                        info.Indexes.Add(indexInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Groups columns into indexes the same way as AddIndexes, but restricts slot 1 with the
        /// table name. It reads flags from the "Indexes" collection instead of querying
        /// sys.indexes. Flags come from the first row that collection returns, whichever index that
        /// row describes.
        /// </summary>
        private static void AddIndexes2(SqlConnection dbConn, TableInfo info)
        {

            string[] restrictions = new string[4];
            restrictions[1] = info.Name;

            using (DataTable sch = dbConn.GetSchema("IndexColumns", restrictions))
            {
                string strName = string.Empty;
                IndexInfo indexInfo = null;
                info.Indexes = new List<IndexInfo>();

                foreach (DataRow index in sch.Rows)
                {
                    bool newIndex = false;
                    string sName = index["INDEX_NAME"].ToString();
                    if (strName != sName)
                    {
                        indexInfo = new IndexInfo();
                        indexInfo.Name = sName;
                        newIndex = true;
                        using (DataTable idxSch = dbConn.GetSchema("Indexes", restrictions))
                        {
                            if (idxSch.Rows.Count>0)
                            {
                                if (idxSch.Rows[0]["PRIMARY"].ToString() == "YES")
                                    indexInfo.Primary = true;
                                if (idxSch.Rows[0][7].ToString() == "CLUSTERED")
                                    indexInfo.Clustered = true;
                                if (idxSch.Rows[0][5].ToString() == "YES")
                                    indexInfo.Unique = true;
                            }
                        }
                        indexInfo.Fields = new List<string>();
                        strName = sName;
                    }
                    indexInfo.Fields.Add(index["COLUMN_NAME"].ToString());
                    if (newIndex)
                    {
                        info.Indexes.Add(indexInfo);
                    }
                }


            }
        }


        /// <summary>
        /// Builds one FieldInfo per row of the "Columns" collection. Slot 2 restricts the rows to
        /// this table name.
        /// </summary>
        private void AddFields(SqlConnection dbConn, TableInfo info)
        {
            info.Fields = new List<FieldInfo>();

            string[] restrictions = new string[4];
            restrictions[2] = info.Name;
            using (DataTable sch = dbConn.GetSchema("Columns", restrictions))
            {
                foreach (DataRow column in sch.Rows)
                {
                    try
                    {
                        FieldInfo field = new FieldInfo();
                        field.Name = column["COLUMN_NAME"].ToString();

                        var ftName = column["DATA_TYPE"].ToString();

                        SqlDbType valueDT;
                        // An int column named exactly AutoID is mapped as if it were a long. Every
                        // other column maps from its DATA_TYPE text through
                        // SqlHelper.GetDbStringType.
                        if ((ftName == "int") && (field.Name == "AutoID")){
                            valueDT = SqlHelper.GetDbType(typeof(long));
                        }else
                            valueDT = SqlHelper.GetDbStringType(ftName);

                        field.DataType = valueDT;
                        field.Nullable = column["IS_NULLABLE"].ToString();
                        field.Collation = column["COLLATION_NAME"].ToString();

                        // Only these four types read a length; all other types keep Size 0. A null
                        // length would make Convert.ToInt32 throw, which drops the column in the
                        // catch below. A (max) column reports -1.
                        if ((field.DataType == SqlDbType.Char) || (field.DataType == SqlDbType.VarChar) ||
                            (field.DataType == SqlDbType.NVarChar) || (field.DataType == SqlDbType.Text))
                        {
                            field.Size = Convert.ToInt32(column["CHARACTER_MAXIMUM_LENGTH"]);
                        }
                        // For decimal(18,2), Precision becomes 18 and Scale becomes 2.
                        if (field.DataType == SqlDbType.Decimal)
                        {
                            field.Precision = Convert.ToInt32(column["NUMERIC_PRECISION"]);
                            field.Scale = Convert.ToInt32(column["NUMERIC_SCALE"]);
                        }
                        // Any column whose mapped type is BigInt is flagged here, including an
                        // AutoID int mapped through long.
                        if (field.DataType == SqlDbType.BigInt)
                        {
                            field.IsAutoNumber = true;
                        }
                        info.Fields.Add(field);
                    }
                    catch (Exception ex)
                    {
                        // A column that fails to convert is printed and left out of Fields, and
                        // the remaining columns still load.
                        Console.WriteLine(ex.Message);
                    }
                }
            }

        }
    }
}
