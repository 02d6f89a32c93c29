// Stand-in for SQL Server: the T-SQL modules that SQLite lacks. Scalar functions made by CREATE FUNCTION are
// kept in a table __functions of their catalog and run statement by statement (DECLARE, SET, IF, RETURN), each
// expression by SQLite with the function's variables bound. Writes to a view go to the table its FROM names first.
// A view over another catalog's tables, which SQLite keeps in no catalog, is kept in __views and made a TEMP view in
// each session.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Functions
    {
        /// <summary>Makes every function of the connection's catalogs callable on it; the session's own catalog wins a name.</summary>
        public static void Register(SqliteConnection conn)
        {
            var functions = new Dictionary<string, (string[] Names, string Body)>(StringComparer.OrdinalIgnoreCase);
            foreach (string schema in Schemas(conn).Where(s => HasTable(conn, s, "__functions")))
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT name, params, body FROM \"{schema}\".__functions";
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    functions.TryAdd(r.GetString(0), (r.GetString(1).Split(',', StringSplitOptions.RemoveEmptyEntries), r.GetString(2)));
            }
            foreach (var (name, f) in functions)
                conn.CreateFunction<object>(name, args => Run(conn, f.Names, f.Body, args));
        }

        public static IEnumerable<string> Schemas(SqliteConnection conn)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT name FROM pragma_database_list WHERE name <> 'temp' ORDER BY seq";
            using var r = cmd.ExecuteReader();
            var list = new List<string>();
            while (r.Read())
                list.Add(r.GetString(0));
            return list;
        }

        public static bool HasTable(SqliteConnection conn, string schema, string name)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT count(*) FROM \"{schema}\".sqlite_master WHERE name = $n COLLATE NOCASE";
            cmd.Parameters.AddWithValue("$n", name);
            return (long)cmd.ExecuteScalar() > 0;
        }

        private static object Run(SqliteConnection conn, string[] names, string body, object[] args)
        {
            var vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < names.Length; i++)
                vars[names[i]] = i < args.Length ? args[i] ?? DBNull.Value : DBNull.Value;
            body = Regex.Replace(body.Trim(), @"^BEGIN\b|\bEND\s*;?\s*$", "", RegexOptions.IgnoreCase);
            foreach (string statement in SqlTranslator.SplitStatements(body))
            {
                if (Step(conn, statement.Trim(), vars, out object result))
                    return result is DBNull ? null : result;
            }
            return null;
        }

        /// <summary>Runs one statement of a function body; true when it returned.</summary>
        private static bool Step(SqliteConnection conn, string statement, Dictionary<string, object> vars, out object result)
        {
            result = null;
            Match m;
            if ((m = Regex.Match(statement, @"^IF\s+(.*?)\s+((?:SET|RETURN)\b.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
                return Convert.ToInt64(Eval(conn, "CASE WHEN " + m.Groups[1].Value + " THEN 1 ELSE 0 END", vars)) == 1 &&
                       Step(conn, m.Groups[2].Value, vars, out result);
            if ((m = Regex.Match(statement, @"^DECLARE\s+(@\w+)\s+\w+(?:\s*\([^)]*\))?\s*(?:=\s*(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
                vars[m.Groups[1].Value] = m.Groups[2].Success ? Eval(conn, m.Groups[2].Value, vars) : DBNull.Value;
            else if ((m = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
                vars[m.Groups[1].Value] = Eval(conn, m.Groups[2].Value, vars);
            else if ((m = Regex.Match(statement, @"^RETURN\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline)).Success)
            {
                result = Eval(conn, m.Groups[1].Value, vars);
                return true;
            }
            else if (statement.Length > 0)
                throw new SqlError(50000, "Statement not run by the stand-in inside a function: " + statement);
            return false;
        }

        private static object Eval(SqliteConnection conn, string expression, Dictionary<string, object> vars)
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT " + SqlTranslator.Translate(expression, "");
            foreach (Match p in Regex.Matches(cmd.CommandText, @"@\w+"))
                if (vars.TryGetValue(p.Value, out var value) && !cmd.Parameters.Contains(p.Value))
                    cmd.Parameters.AddWithValue(p.Value, value);
            return cmd.ExecuteScalar() ?? DBNull.Value;
        }
    }

    public static class Views
    {
        private const string Name = @"(?:\[[^\]]+\]|""[^""]+""|\w+)";

        /// <summary>
        /// An INSERT, UPDATE or DELETE on a view, as SQL Server allows, goes to the view's first base table. UPDATE and
        /// DELETE keep the view's WHERE by that table's key: WHERE key IN (SELECT key FROM view WHERE …).
        /// </summary>
        public static string WriteThrough(SqliteConnection conn, string sql)
        {
            var m = Regex.Match(sql, $@"^\s*(INSERT\s+INTO|UPDATE|DELETE\s+FROM|DELETE)\s+(?:({Name})\.)?({Name})", RegexOptions.IgnoreCase);
            if (!m.Success)
                return sql;
            string view = m.Groups[3].Value.Trim('[', ']', '"');
            string schema = m.Groups[2].Success ? m.Groups[2].Value.Trim('[', ']', '"') : null;
            string definition = null;
            // The first catalog that has the name decides, as name lookup does.
            foreach (string s in schema != null ? new[] { schema } : Functions.Schemas(conn))
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT CASE WHEN type = 'view' THEN sql ELSE '' END FROM \"{s}\".sqlite_master WHERE type IN ('table', 'view') AND name = $n COLLATE NOCASE";
                cmd.Parameters.AddWithValue("$n", view);
                if ((definition = cmd.ExecuteScalar() as string) != null)
                {
                    schema = s;
                    break;
                }
            }
            if (string.IsNullOrEmpty(definition))
                return sql;
            string table = Regex.Match(Regex.Replace(definition, @"^.*?\bAS\b", "", RegexOptions.IgnoreCase | RegexOptions.Singleline),
                $@"\bFROM\s+(?:{Name}\.)?({Name})", RegexOptions.IgnoreCase).Groups[1].Value.Trim('[', ']', '"');
            string target = $"\"{schema}\".\"{table}\"";
            string rest = sql.Substring(m.Index + m.Length);
            string head = m.Groups[1].Value + " " + target;
            int where = TopLevelWhere(rest);
            if (m.Groups[1].Value.StartsWith("INSERT", StringComparison.OrdinalIgnoreCase) || where < 0)
                return head + rest;
            using var keys = conn.CreateCommand();
            keys.CommandText = $"SELECT name FROM pragma_table_info('{table}', '{schema}') WHERE pk > 0";
            var key = new List<string>();
            using (var r = keys.ExecuteReader())
                while (r.Read())
                    key.Add(r.GetString(0));
            if (key.Count != 1)
                return head + rest;
            return $"{head}{rest.Substring(0, where)} WHERE \"{key[0]}\" IN (SELECT \"{key[0]}\" FROM \"{schema}\".\"{view}\" WHERE {rest.Substring(where + 5)})";
        }

        /// <summary>A view just made that finds a table only in another catalog is kept across catalogs instead.</summary>
        public static void CheckCatalogs(Session session, string statement)
        {
            var view = Regex.Match(statement, $@"^\s*CREATE\s+VIEW\s+(?:{Name}\.)?({Name})", RegexOptions.IgnoreCase);
            if (!view.Success)
                return;
            string name = view.Groups[1].Value.Trim('[', ']', '"');
            using var cmd = session.Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM main.\"{name}\" LIMIT 0";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SqliteException ex) when (ex.Message.Contains("no such table: main."))
            {
                cmd.CommandText = $"DROP VIEW main.\"{name}\"";
                cmd.ExecuteNonQuery();
                KeepAcrossCatalogs(session, statement);
            }
        }

        /// <summary>Keeps a CREATE VIEW that names another catalog's tables, and makes it a TEMP view of this session.</summary>
        public static void KeepAcrossCatalogs(Session session, string createView)
        {
            using var cmd = session.Connection.CreateCommand();
            cmd.CommandText = "CREATE TABLE IF NOT EXISTS main.__views (name TEXT PRIMARY KEY COLLATE NOCASE, definition TEXT);" +
                              "INSERT OR REPLACE INTO main.__views VALUES ($name, $definition)";
            cmd.Parameters.AddWithValue("$name", Regex.Match(createView, $@"\bVIEW\s+(?:{Name}\.)?({Name})", RegexOptions.IgnoreCase).Groups[1].Value.Trim('[', ']', '"'));
            cmd.Parameters.AddWithValue("$definition", createView);
            cmd.ExecuteNonQuery();
            CreateAcrossCatalogs(session);
        }

        /// <summary>The kept views of every catalog as TEMP views of the session, its own catalog's names first.</summary>
        public static void CreateAcrossCatalogs(Session session)
        {
            var views = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string schema in Functions.Schemas(session.Connection).Where(s => Functions.HasTable(session.Connection, s, "__views")))
            {
                using var read = session.Connection.CreateCommand();
                read.CommandText = $"SELECT name, definition FROM \"{schema}\".__views";
                using var r = read.ExecuteReader();
                while (r.Read())
                    views.TryAdd(r.GetString(0), r.GetString(1));
            }
            foreach (var (name, definition) in views)
            {
                using var create = session.Connection.CreateCommand();
                create.CommandText = $"DROP VIEW IF EXISTS temp.\"{name}\";" +
                    Regex.Replace(SqlTranslator.Translate(definition, session.Catalog), @"^\s*CREATE\s+VIEW\s+(?:" + Name + @"\.)?", "CREATE TEMP VIEW ", RegexOptions.IgnoreCase);
                create.ExecuteNonQuery();
            }
        }

        /// <summary>The index of the WHERE outside quotes and brackets, or -1.</summary>
        private static int TopLevelWhere(string sql)
        {
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                    i = sql.IndexOf('\'', i + 1) is int j && j < 0 ? sql.Length : j;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && Regex.IsMatch(sql.Substring(i), @"^WHERE\b", RegexOptions.IgnoreCase) && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])))
                    return i;
            }
            return -1;
        }
    }
}
