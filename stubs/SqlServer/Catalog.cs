// Stand-in for SQL Server: its catalog and the DDL that SQLite lacks. sysobjects, syscolumns, systypes, sys.objects,
// sys.tables, sys.indexes and INFORMATION_SCHEMA.TABLES/VIEWS/COLUMNS are TEMP views over SQLite's own catalog, and the
// procedures that SqlConnection.GetSchema calls (sp_columns_managed, sp_indexcolumns_managed) read them. An index made
// by CREATE INDEX or ADD CONSTRAINT ... PRIMARY KEY is a SQLite index named table$name, its primary and clustered flags
// kept in __indexes. ALTER COLUMN rewrites the column's declaration in SQLite's catalog. A trigger runs FOR EACH ROW,
// with inserted and deleted as the row's NEW and OLD values; one of several events is kept as name$EVENT.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Unlike SQL Server, these catalog views put every object in schema dbo with schema and user
    /// id 1. The object id in sysobjects, sys.objects and sys.indexes is the object's name rather
    /// than an integer. Every text column reports the one fixed collation, where SQL Server lets
    /// each column have its own.
    /// </summary>
    public static class Catalog
    {
        /// <summary>The server's collation, the one that TdsServer announces (sort id 52).</summary>
        public const string Collation = "SQL_Latin1_General_CP1_CI_AS";

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string Name = @"(?:\[(?:dbo|[^\]]+)\]\.|dbo\.)?\[?([^\]\s(),]+)\]?";

        public static void CreateViews(SqliteConnection conn, string catalog)
        {
            string cat = catalog.Replace("'", "''");
            // syscolumns gives every decimal and numeric a length of 9 and any unlisted type 8,
            // where SQL Server's decimal length follows its precision. systypes lists only the
            // types some column uses, where SQL Server's lists every type.
            Run(conn, "CREATE TABLE IF NOT EXISTS main.__functions (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT);" +
                "CREATE TABLE IF NOT EXISTS main.__indexes (name TEXT PRIMARY KEY COLLATE NOCASE, is_primary INT, clustered INT);" +
                "CREATE TEMP VIEW catalog_columns AS SELECT *, type IN ('nvarchar', 'nchar', 'ntext', 'varchar', 'char', 'text') AS is_text FROM (" +
                " SELECT m.name AS table_name, p.cid + 1 AS colid, p.name AS name, p.dflt_value AS dflt," +
                " CASE WHEN p.\"notnull\" OR (p.pk AND upper(p.type) = 'INTEGER') THEN 0 ELSE 1 END AS nullable," +
                " CASE replace(lower(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1))), ' real', '') WHEN 'integer' THEN 'int' WHEN '' THEN 'nvarchar'" +
                "  ELSE replace(lower(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1))), ' real', '') END AS type," +
                " CAST(nullif(substr(p.type, instr(p.type || '(', '(') + 1), '') AS INTEGER) AS size," +
                " CAST(nullif(substr(p.type, instr(p.type || ',', ',') + 1), '') AS INTEGER) AS scale" +
                " FROM main.sqlite_master m JOIN pragma_table_info(m.name, 'main') p" +
                " WHERE m.type IN ('table', 'view') AND substr(m.name, 1, 2) <> '__' AND m.name NOT LIKE 'sqlite%');" +
                $"CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT '{cat}' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, table_name AS TABLE_NAME," +
                " name AS COLUMN_NAME, colid AS ORDINAL_POSITION, dflt AS COLUMN_DEFAULT, CASE WHEN nullable THEN 'YES' ELSE 'NO' END AS IS_NULLABLE," +
                " type AS DATA_TYPE, CASE WHEN is_text THEN ifnull(size, -1) END AS CHARACTER_MAXIMUM_LENGTH," +
                " CASE WHEN type IN ('decimal', 'numeric') THEN ifnull(size, 18) END AS NUMERIC_PRECISION," +
                " CASE WHEN type IN ('decimal', 'numeric') THEN ifnull(scale, 0) END AS NUMERIC_SCALE," +
                $" NULL AS COLLATION_CATALOG, CASE WHEN is_text THEN '{Collation}' END AS COLLATION_NAME FROM catalog_columns;" +
                $"CREATE TEMP VIEW INFORMATION_SCHEMA_TABLES AS SELECT '{cat}' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME," +
                " CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_master" +
                " WHERE type IN ('table', 'view') AND substr(name, 1, 2) <> '__' AND name NOT LIKE 'sqlite%';" +
                "CREATE TEMP VIEW INFORMATION_SCHEMA_VIEWS AS SELECT TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, 'NONE' AS CHECK_OPTION, 'NO' AS IS_UPDATABLE" +
                " FROM INFORMATION_SCHEMA_TABLES WHERE TABLE_TYPE = 'VIEW';" +
                "CREATE TEMP VIEW sysobjects AS SELECT name AS id, name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END AS xtype," +
                " CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'TR' END AS type, 1 AS uid FROM main.sqlite_master" +
                " WHERE type IN ('table', 'view', 'trigger') AND substr(name, 1, 2) <> '__' AND name NOT LIKE 'sqlite%' AND instr(name, '$') = 0" +
                " UNION ALL SELECT name, name, 'FN', 'FN', 1 FROM main.__functions;" +
                "CREATE TEMP VIEW syscolumns AS SELECT table_name AS id, name, type AS xtype, colid, nullable AS isnullable," +
                " CASE WHEN type IN ('nvarchar', 'nchar', 'ntext') THEN ifnull(size * 2, -1) WHEN is_text THEN ifnull(size, -1)" +
                "  WHEN type IN ('bit', 'tinyint') THEN 1 WHEN type = 'smallint' THEN 2 WHEN type = 'int' THEN 4 WHEN type IN ('decimal', 'numeric') THEN 9 ELSE 8 END AS length," +
                $" CASE WHEN is_text THEN '{Collation}' END AS collation, CASE WHEN type IN ('decimal', 'numeric') THEN ifnull(size, 18) END AS prec," +
                " CASE WHEN type IN ('decimal', 'numeric') THEN ifnull(scale, 0) END AS scale FROM catalog_columns;" +
                "CREATE TEMP VIEW systypes AS SELECT DISTINCT type AS xtype, type AS name FROM catalog_columns;" +
                "CREATE TEMP VIEW sys_objects AS SELECT id AS object_id, name, 1 AS schema_id, xtype AS type FROM sysobjects;" +
                "CREATE TEMP VIEW sys_tables AS SELECT object_id, name, schema_id FROM sys_objects WHERE type = 'U';" +
                "CREATE TEMP VIEW sys_indexes AS SELECT m.name AS object_id, CASE WHEN il.origin = 'pk' THEN 'PK__' || m.name" +
                "  WHEN substr(il.name, 1, length(m.name) + 1) = m.name || '$' THEN substr(il.name, length(m.name) + 2) ELSE il.name END AS name," +
                " il.seq + 2 AS index_id, il.\"unique\" AS is_unique, CASE WHEN il.origin = 'pk' OR x.is_primary THEN 1 ELSE 0 END AS is_primary_key," +
                " CASE WHEN il.origin = 'u' THEN 1 ELSE 0 END AS is_unique_constraint, CASE WHEN il.origin = 'pk' OR x.clustered THEN 1 ELSE 2 END AS type," +
                " CASE WHEN il.origin = 'pk' OR x.clustered THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END AS type_desc, il.name AS sqlite_name" +
                " FROM main.sqlite_master m JOIN pragma_index_list(m.name, 'main') il LEFT JOIN main.__indexes x ON x.name = il.name" +
                " WHERE m.type = 'table' AND substr(m.name, 1, 2) <> '__';" +
                $"CREATE TEMP VIEW sys_indexcolumns AS SELECT '{cat}' AS constraint_catalog, 'dbo' AS constraint_schema, i.name AS constraint_name," +
                $" '{cat}' AS table_catalog, 'dbo' AS table_schema, i.object_id AS table_name, ii.name AS column_name, ii.seqno + 1 AS ordinal_position," +
                " (SELECT c.type FROM catalog_columns c WHERE c.table_name = i.object_id AND c.name = ii.name) AS KeyType, i.name AS index_name" +
                " FROM sys_indexes i JOIN pragma_index_info(i.sqlite_name, 'main') ii;");
            // SCHEMA_NAME gives dbo for any argument, where SQL Server gives null for an id that
            // names no schema.
            conn.CreateFunction("SCHEMA_NAME", (object id) => "dbo");
        }

        /// <summary>
        /// IF [NOT] EXISTS (…) SELECT … ELSE SELECT …, the schema procedures, and CREATE VIEW … AS (…) in forms SQLite runs.
        /// </summary>
        public static string Rewrite(string sql)
        {
            var procedure = Regex.Match(sql, @"^\s*EXEC\s+sys\.(sp_columns_managed|sp_indexcolumns_managed)\s+(@\w+(?:\s*,\s*@\w+)*)", Options);
            if (procedure.Success)
            {
                var p = Regex.Matches(procedure.Groups[2].Value, @"@\w+").Select(m => m.Value).ToList();
                string[] names = procedure.Groups[1].Value == "sp_columns_managed"
                    ? new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME" }
                    : new[] { "table_catalog", "table_schema", "table_name", "constraint_name", "column_name" };
                string where = string.Join(" AND ", names.Zip(p, (n, v) => $"({n} = {v} COLLATE NOCASE OR {v} IS NULL)"));
                return procedure.Groups[1].Value == "sp_columns_managed"
                    ? $"SELECT * FROM INFORMATION_SCHEMA_COLUMNS WHERE {where} ORDER BY TABLE_NAME, ORDINAL_POSITION"
                    : $"SELECT * FROM sys_indexcolumns WHERE {where} ORDER BY table_name, index_name, ordinal_position";
            }
            // Only IF [NOT] EXISTS (…) followed by exactly SELECT … ELSE SELECT … becomes a query,
            // and its two branches are joined by UNION ALL, so they must have the same number of
            // columns; SQL Server runs IF with any statements and branches of any shape, while any
            // other IF form reaches SQLite, which has no IF.
            var test = Regex.Match(sql, @"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", Options);
            if (test.Success)
            {
                int end = Closing(sql, test.Index + test.Length - 1);
                string condition = (test.Groups[1].Success ? "NOT " : "") + "EXISTS " + sql.Substring(test.Index + test.Length - 1, end - test.Index - test.Length + 2);
                var branches = Regex.Match(sql.Substring(end + 1), @"^\s*(SELECT\b.*?)\s+ELSE\s+(SELECT\b.*?)\s*$", Options);
                if (branches.Success)
                    return $"SELECT * FROM ({branches.Groups[1].Value}) WHERE {condition} UNION ALL SELECT * FROM ({branches.Groups[2].Value}) WHERE NOT {condition}";
            }
            var view = Regex.Match(sql, @"^(\s*CREATE\s+VIEW\s+\S+\s+AS\s*)\(", Options);
            if (view.Success && Closing(sql, view.Length - 1) == sql.TrimEnd().Length - 1)
                return view.Groups[1].Value + sql.Substring(view.Length, sql.TrimEnd().Length - view.Length - 1);
            return sql;
        }

        /// <summary>Carries out the DDL named at the top; null when the statement is none of it.</summary>
        public static StatementResult Run(Session session, string sql)
        {
            var conn = session.Connection;
            Match m;
            if ((m = Regex.Match(sql, $@"^\s*CREATE\s+(UNIQUE\s+)?(CLUSTERED\s+|NONCLUSTERED\s+)?INDEX\s+{Name}\s+ON\s+{Name}\s*\(([^)]*)\)", Options)).Success)
                return CreateIndex(conn, m.Groups[4].Value, m.Groups[3].Value, m.Groups[5].Value, m.Groups[1].Success, false,
                    m.Groups[2].Value.Trim().Equals("CLUSTERED", StringComparison.OrdinalIgnoreCase));
            // The key's columns are not checked for NOT NULL, so a nullable column takes the key
            // here, where SQL Server refuses a primary key on a nullable column.
            if ((m = Regex.Match(sql, $@"^\s*ALTER\s+TABLE\s+{Name}\s+ADD\s+CONSTRAINT\s+{Name}\s+PRIMARY\s+KEY\s*(CLUSTERED|NONCLUSTERED)?\s*\(([^)]*)\)", Options)).Success)
            {
                if (Scalar(conn, "SELECT count(*) FROM sys_indexes WHERE object_id = $t COLLATE NOCASE AND is_primary_key = 1", m.Groups[1].Value) is long n && n > 0)
                    throw new SqlError(1779, $"Table '{m.Groups[1].Value}' already has a primary key defined on it.");
                return CreateIndex(conn, m.Groups[1].Value, m.Groups[2].Value, m.Groups[4].Value, true, true,
                    !m.Groups[3].Value.Equals("NONCLUSTERED", StringComparison.OrdinalIgnoreCase));
            }
            if ((m = Regex.Match(sql, $@"^\s*ALTER\s+TABLE\s+{Name}\s+DROP\s+CONSTRAINT\s+{Name}\s*$", Options)).Success)
                return DropIndex(conn, m.Groups[1].Value, m.Groups[2].Value, new SqlError(3728, $"'{m.Groups[2].Value}' is not a constraint. Could not drop constraint. See previous errors."));
            if ((m = Regex.Match(sql, $@"^\s*DROP\s+INDEX\s+{Name}\s+ON\s+{Name}\s*$", Options)).Success)
                return DropIndex(conn, m.Groups[2].Value, m.Groups[1].Value,
                    new SqlError(3701, $"Cannot drop the index '{m.Groups[2].Value}.{m.Groups[1].Value}', because it does not exist or you do not have permission."));
            if ((m = Regex.Match(sql, $@"^\s*ALTER\s+TABLE\s+{Name}\s+ALTER\s+COLUMN\s+{Name}\s+(.*?)\s*$", Options)).Success)
            {
                AlterColumn(session, m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
                return new StatementResult { Verb = "ALTER" };
            }
            if ((m = Regex.Match(sql, $@"^\s*(CREATE|ALTER)\s+TRIGGER\s+{Name}\s+ON\s+{Name}\s+(?:AFTER|FOR)\s+(\w+(?:\s*,\s*\w+)*)\s+AS\s+(.*)$", Options)).Success)
            {
                CreateTrigger(session, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value);
                return new StatementResult { Verb = m.Groups[1].Value.ToUpperInvariant() };
            }
            if ((m = Regex.Match(sql, $@"^\s*DROP\s+(FUNCTION|TRIGGER)\s+{Name}\s*$", Options)).Success)
            {
                bool function = m.Groups[1].Value.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase);
                if (Scalar(conn, function ? "SELECT count(*) FROM main.__functions WHERE name = $t" : "SELECT count(*) FROM sysobjects WHERE xtype = 'TR' AND name = $t COLLATE NOCASE", m.Groups[2].Value) is long n && n == 0)
                    throw new SqlError(3701, $"Cannot drop the {m.Groups[1].Value.ToLowerInvariant()} '{m.Groups[2].Value}', because it does not exist or you do not have permission.");
                if (function)
                    Scalar(conn, "DELETE FROM main.__functions WHERE name = $t", m.Groups[2].Value);
                else
                    DropTrigger(conn, m.Groups[2].Value);
                return new StatementResult { Verb = "DROP" };
            }
            return null;
        }

        private static StatementResult CreateIndex(SqliteConnection conn, string table, string name, string columns, bool unique, bool primary, bool clustered)
        {
            string keys = string.Join(", ", columns.Split(',').Select(c => "\"" + c.Trim().Trim('[', ']') + "\""));
            string index = table + "$" + name;
            try
            {
                // CLUSTERED is only recorded in __indexes: rows stay in SQLite's rowid order,
                // where SQL Server stores the table in the clustered key's order.
                Run(conn, $"CREATE {(unique ? "UNIQUE " : "")}INDEX \"{index}\" ON \"{table}\" ({keys})");
            }
            catch (SqliteException ex) when (ex.Message.Contains("already exists"))
            {
                throw new SqlError(1913, $"The operation failed because an index or statistics with name '{name}' already exists on table '{table}'.");
            }
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO main.__indexes VALUES ($n, $p, $c)";
            cmd.Parameters.AddWithValue("$n", index);
            cmd.Parameters.AddWithValue("$p", primary ? 1 : 0);
            cmd.Parameters.AddWithValue("$c", clustered ? 1 : 0);
            cmd.ExecuteNonQuery();
            return new StatementResult { Verb = "CREATE" };
        }

        private static StatementResult DropIndex(SqliteConnection conn, string table, string name, SqlError missing)
        {
            string index = Scalar(conn, "SELECT sqlite_name FROM sys_indexes WHERE object_id = $t COLLATE NOCASE AND name = $n COLLATE NOCASE", table, name) as string;
            // An index that SQLite made from a PRIMARY KEY or UNIQUE inside CREATE TABLE has no
            // '$' in its name, so dropping it gives the not-found error, where SQL Server drops
            // such a constraint.
            if (index == null || !index.Contains('$'))
                throw missing;
            Run(conn, $"DROP INDEX main.\"{index}\"");
            Scalar(conn, "DELETE FROM main.__indexes WHERE name = $t", index);
            return new StatementResult { Verb = "DROP" };
        }

        /// <summary>Gives the column its new declaration (type, NULL or NOT NULL) in the table's CREATE TABLE text.</summary>
        private static void AlterColumn(Session session, string table, string column, string declaration)
        {
            var conn = session.Connection;
            string create = Scalar(conn, "SELECT sql FROM main.sqlite_master WHERE type = 'table' AND name = $t COLLATE NOCASE", table) as string ??
                            throw new SqlError(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
            declaration = Regex.Replace(declaration, @"\s+COLLATE\s+\w+", "", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(declaration, @"\bNOT\s+NULL\b", RegexOptions.IgnoreCase) &&
                Scalar(conn, $"SELECT count(*) FROM main.\"{table}\" WHERE \"{column}\" IS NULL") is long n && n > 0)
                throw new SqlError(515, $"Cannot insert the value NULL into column '{column}', table '{session.Catalog}.dbo.{table}'; column does not allow nulls. ALTER TABLE fails.");
            int open = create.IndexOf('('), close = Closing(create, open);
            var parts = Split(create.Substring(open + 1, close - open - 1));
            int i = parts.FindIndex(p => Regex.Match(p, @"^\s*[\[""]?([^\]""\s]+)").Groups[1].Value.Equals(column, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new SqlError(4924, $"ALTER TABLE ALTER COLUMN failed because column '{column}' does not exist in table '{table}'.");
            // A column declared PRIMARY KEY in CREATE TABLE keeps its old declaration and the
            // statement still reports success, where SQL Server refuses to alter a column its
            // primary key depends on.
            if (Regex.IsMatch(parts[i], @"\bPRIMARY\s+KEY\b", RegexOptions.IgnoreCase))
                return;
            string translated = SqlTranslator.Translate($"CREATE TABLE x (\"{column}\" {declaration})", session.Catalog);
            parts[i] = " " + translated.Substring(translated.IndexOf('(') + 1, translated.LastIndexOf(')') - translated.IndexOf('(') - 1);
            string altered = create.Substring(0, open + 1) + string.Join(",", parts) + create.Substring(close);
            // Only the declaration in sqlite_master changes: stored values are not converted to
            // the new type, where SQL Server converts each value or fails the statement.
            long version = (long)Scalar(conn, "PRAGMA main.schema_version");
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA writable_schema = ON; UPDATE main.sqlite_master SET sql = $s WHERE type = 'table' AND name = $t COLLATE NOCASE; " +
                                  $"PRAGMA writable_schema = OFF; PRAGMA main.schema_version = {version + 1}";
                cmd.Parameters.AddWithValue("$s", altered);
                cmd.Parameters.AddWithValue("$t", table);
                cmd.ExecuteNonQuery();
            }
            session.TableTypes.Clear();
        }

        /// <summary>One SQLite trigger an event: the body's statements, with inserted and deleted as the row's NEW and OLD values.</summary>
        private static void CreateTrigger(Session session, string name, string table, string events, string body)
        {
            var conn = session.Connection;
            DropTrigger(conn, name);
            var columns = new List<string>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = $"SELECT name FROM pragma_table_info('{table.Replace("'", "''")}', 'main')";
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    columns.Add(r.GetString(0));
            }
            body = Regex.Replace(body.Trim(), @"^BEGIN\b|\bEND\s*;?\s*$|\bSET\s+NOCOUNT\s+\w+\s*;?", "", RegexOptions.IgnoreCase);
            var list = events.Split(',').Select(e => e.Trim().ToUpperInvariant()).ToList();
            foreach (string e in list)
            {
                string Row(string rows, string alias) =>
                    $"(SELECT {string.Join(", ", columns.Select(c => $"{(rows == "inserted" ? "NEW" : "OLD")}.\"{c}\" AS \"{c}\""))}) {alias}";
                var statements = SqlTranslator.SplitStatements(body).Where(s => s.Trim().Length > 0).Select(s =>
                    Regex.Replace(SqlTranslator.Translate(s, session.Catalog),
                        @"\b(inserted|deleted)\b(?!\s*\.)(\s+(?:AS\s+)?(?!(?:WHERE|ON|INNER|LEFT|RIGHT|JOIN|GROUP|ORDER|UNION|CROSS|OUTER)\b)\w+)?",
                        m => Row(m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Success ? m.Groups[2].Value : "AS " + m.Groups[1].Value), RegexOptions.IgnoreCase));
                string trigger = e == list[0] ? name : name + "$" + e;
                Run(conn, $"CREATE TRIGGER main.\"{trigger}\" AFTER {e} ON \"{table}\" FOR EACH ROW BEGIN {string.Join("; ", statements)}; END");
            }
        }

        private static void DropTrigger(SqliteConnection conn, string name)
        {
            var triggers = new List<string>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "SELECT name FROM main.sqlite_master WHERE type = 'trigger' AND (name = $n COLLATE NOCASE OR name LIKE $n || '$%')";
                cmd.Parameters.AddWithValue("$n", name);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    triggers.Add(r.GetString(0));
            }
            foreach (string t in triggers)
                Run(conn, $"DROP TRIGGER main.\"{t}\"");
        }

        /// <summary>The parts of a list at its top level, split on commas outside parentheses and quotes.</summary>
        private static List<string> Split(string list)
        {
            var parts = new List<string>();
            int depth = 0, from = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i] == '\'' || list[i] == '"' || list[i] == '[')
                    i = list.IndexOf(list[i] == '[' ? ']' : list[i], i + 1);
                else if (list[i] == '(') depth++;
                else if (list[i] == ')') depth--;
                else if (list[i] == ',' && depth == 0)
                {
                    parts.Add(list[from..i]);
                    from = i + 1;
                }
            }
            parts.Add(list[from..]);
            return parts;
        }

        /// <summary>The index of the parenthesis that closes the one at <paramref name="open"/>.</summary>
        private static int Closing(string sql, int open)
        {
            int depth = 0;
            for (int i = open; i < sql.Length; i++)
            {
                if (sql[i] == '\'')
                    i = sql.IndexOf('\'', i + 1) is int j && j < 0 ? sql.Length : j;
                else if (sql[i] == '(') depth++;
                else if (sql[i] == ')' && --depth == 0)
                    return i;
            }
            return sql.Length;
        }

        private static object Scalar(SqliteConnection conn, string sql, params string[] values)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (values.Length > 0)
                cmd.Parameters.AddWithValue("$t", values[0]);
            if (values.Length > 1)
                cmd.Parameters.AddWithValue("$n", values[1]);
            return cmd.ExecuteScalar();
        }

        internal static void Run(SqliteConnection conn, string sql)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
    }
}
