// Stand-in for SQL Server: the SQLite side. Each catalog is one SQLite file in the data folder; a session
// opens its catalog as "main" and attaches the others under their own names, so [Invest Service].dbo.X
// works. T-SQL that the program sends is rewritten into SQLite's dialect before it runs.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Statements run on SQLite, and the type of each result column comes from SQLite's declared
    /// type and from the values returned, where SQL Server types results by declaration alone.
    /// Decimal values are stored and computed as double-precision REAL, so they lose the exact
    /// digits that SQL Server's decimal keeps.
    /// </summary>
    public enum ColumnType { Int, BigInt, Bit, Decimal, Float, DateTime, Text }

    public class ResultColumn
    {
        public string Name;
        public ColumnType Type;
        public byte Scale;
        public bool Plp;
    }

    /// <summary>One statement's outcome: a result set (Columns set) or a count of rows changed.</summary>
    public class StatementResult
    {
        public List<ResultColumn> Columns;
        public List<object[]> Rows = new();
        public int RecordsAffected = -1;
        public string Verb = "";
    }

    /// <summary>An error as SQL Server would number it.</summary>
    public class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message) => Number = number;

        public int Number { get; }
    }

    public class Engine
    {
        private readonly string dataFolder;
        private readonly object createLock = new();

        public Engine(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
        }

        private string FileOf(string catalog) => Path.Combine(dataFolder, catalog + ".db");

        public string FindCatalog(string name) =>
            Directory.GetFiles(dataFolder, "*.db").Select(Path.GetFileNameWithoutExtension)
                .FirstOrDefault(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));

        public void CreateCatalog(string name)
        {
            lock (createLock)
            {
                if (FindCatalog(name) != null)
                    throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                using var c = new SqliteConnection("Data Source=" + FileOf(name));
                c.Open();
                using var cmd = c.CreateCommand();
                cmd.CommandText = "PRAGMA journal_mode=WAL";
                cmd.ExecuteNonQuery();
            }
        }

        public Session Open(string catalog)
        {
            string name = FindCatalog(catalog ?? "") ??
                          throw new SqlError(4060, $"Cannot open database \"{catalog}\" requested by the login. The login failed.");
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(name), DefaultTimeout = 30, Pooling = false }.ToString());
            conn.Open();
            var session = new Session { Catalog = name, Connection = conn };
            var sql = new StringBuilder();
            // Catalogs are attached only when a session opens, so a database created later can't
            // be named from sessions already open, where SQL Server resolves three-part names at
            // each statement.
            foreach (var other in Directory.GetFiles(dataFolder, "*.db").Select(Path.GetFileNameWithoutExtension).Where(o => o != name))
                sql.Append("ATTACH DATABASE '" + FileOf(other).Replace("'", "''") + "' AS \"" + other + "\";");
            if (sql.Length > 0)
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql.ToString();
                cmd.ExecuteNonQuery();
            }
            Catalog.CreateViews(conn, name);
            Functions.Register(conn);
            Views.CreateAcrossCatalogs(session);
            return session;
        }

        /// <summary>Runs a batch statement by statement; stops at the first error, which it throws.</summary>
        public List<StatementResult> Execute(Session session, string batch, IDictionary<string, object> parameters)
        {
            var results = new List<StatementResult>();
            // A module definition is alone in its batch, semicolons of its body included.
            bool module = Regex.IsMatch(batch, @"^\s*(CREATE|ALTER)\s+(FUNCTION|VIEW|TRIGGER|PROC|PROCEDURE)\b", RegexOptions.IgnoreCase);
            foreach (string statement in module ? new[] { batch } : SqlTranslator.SplitStatements(batch))
            {
                var result = ExecuteOne(session, statement, parameters);
                if (result == null)
                    continue;
                results.Add(result);
            }
            return results;
        }

        private StatementResult ExecuteOne(Session session, string statement, IDictionary<string, object> parameters)
        {
            string verb = SqlTranslator.FirstWord(statement);
            var set = Regex.Match(statement, @"^\s*SET\s+(\w+)\s+(ON|OFF)\s*$", RegexOptions.IgnoreCase);
            if (set.Success)
            {
                // Every SET option other than FMTONLY, NOCOUNT among them, is accepted and has no
                // effect, where SQL Server applies each.
                if (set.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
                    session.FormatOnly = set.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                return null;
            }
            var create = Regex.Match(statement, @"^\s*CREATE\s+DATABASE\s+\[?([^\]]+?)\]?\s*$", RegexOptions.IgnoreCase);
            if (create.Success)
            {
                CreateCatalog(create.Groups[1].Value);
                return new StatementResult { Verb = "CREATE" };
            }
            var use = Regex.Match(statement, @"^\s*USE\s+\[?([^\]]+?)\]?\s*$", RegexOptions.IgnoreCase);
            if (use.Success)
            {
                var next = Open(use.Groups[1].Value);
                session.Connection?.Dispose();
                session.Connection = next.Connection;
                session.Catalog = next.Catalog;
                return null;
            }

            statement = Catalog.Rewrite(XmlQueries.Rewrite(session, statement));
            if (statement == "")
                return null;
            try
            {
                if (Catalog.Run(session, statement) is StatementResult done)
                    return done;
            }
            catch (SqliteException ex)
            {
                throw Map(ex);
            }

            var function = Regex.Match(statement, @"^\s*CREATE\s+FUNCTION\s+(?:(?:\[dbo\]|dbo)\.)?\[?(\w+)\]?\s*\((.*?)\)\s*RETURNS\s+\w+(?:\s*\([^)]*\))?\s+AS\s+(.*)$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (function.Success)
            {
                using var define = session.Connection.CreateCommand();
                define.CommandText = "INSERT OR REPLACE INTO main.__functions VALUES ($name, $params, $body)";
                define.Parameters.AddWithValue("$name", function.Groups[1].Value);
                define.Parameters.AddWithValue("$params", string.Join(",", Regex.Matches(function.Groups[2].Value, @"@\w+").Select(m => m.Value)));
                define.Parameters.AddWithValue("$body", function.Groups[3].Value);
                define.ExecuteNonQuery();
                Functions.Register(session.Connection);
                return new StatementResult { Verb = "CREATE" };
            }

            string sql = Views.WriteThrough(session.Connection, SqlTranslator.Translate(statement, session.Catalog));
            using var cmd = session.Connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (Match m in Regex.Matches(sql, @"@\w+"))
            {
                if (parameters != null && parameters.TryGetValue(m.Value, out var value) && !cmd.Parameters.Contains(m.Value))
                    cmd.Parameters.AddWithValue(m.Value, ToSqlite(value));
            }

            try
            {
                using var reader = cmd.ExecuteReader();
                var result = new StatementResult { Verb = verb };
                // Under FMTONLY a statement that returns no columns still runs and changes data,
                // and a query still executes with only its rows left unread, where SQL Server
                // processes no rows.
                if (reader.FieldCount == 0)
                {
                    result.RecordsAffected = reader.RecordsAffected;
                    reader.Close();
                    Views.CheckCatalogs(session, statement);
                    return result;
                }

                result.Columns = new List<ResultColumn>();
                var schema = reader.GetSchemaTable();
                // SQLite keeps no decimal type: a column that the statement converts to decimal is sent as one.
                var decimals = Regex.Matches(statement, @"\b(?:CONVERT\s*\(\s*(?:decimal|numeric|money)\b(?:\s*\([^)]*\))?\s*,(?:[^()]|\([^()]*\))*\)|" +
                    @"CAST\s*\((?:[^()]|\([^()]*\))*?\s+AS\s+(?:decimal|numeric|money)(?:\s*\([^)]*\))?\s*\))\s+(?:AS\s+)?(\[[^\]]+\]|\w+)", RegexOptions.IgnoreCase)
                    .Select(d => d.Groups[1].Value.Trim('[', ']')).ToHashSet(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string declared = DeclaredType(session, schema.Rows[i]) ?? (decimals.Contains(reader.GetName(i)) ? "decimal" : reader.GetDataTypeName(i));
                    result.Columns.Add(ColumnOf(reader.GetName(i), declared));
                }
                while (!session.FormatOnly && reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    result.Rows.Add(row);
                }
                foreach (var (column, i) in result.Columns.Select((c, i) => (c, i)))
                    Settle(column, result.Rows.Select(r => r[i]).Where(v => v != DBNull.Value).ToList());
                return result;
            }
            catch (SqliteException ex) when (ex.Message.Contains("cannot reference objects in database") && verb == "CREATE")
            {
                Views.KeepAcrossCatalogs(session, statement);
                return new StatementResult { Verb = verb };
            }
            catch (SqliteException ex)
            {
                throw Map(ex);
            }
        }

        private static SqlError Map(SqliteException ex)
        {
            string message = ex.Message;
            var table = Regex.Match(message, @"no such table: ([^'\s]+)");
            if (table.Success)
                return new SqlError(208, $"Invalid object name '{table.Groups[1].Value}'.");
            var column = Regex.Match(message, @"no such column: ([^'\s]+)");
            if (column.Success)
                return new SqlError(207, $"Invalid column name '{column.Groups[1].Value}'.");
            if (message.Contains("syntax error"))
                return new SqlError(102, message);
            // Any SQLite error not matched above comes out as number 50000 with SQLite's own text,
            // the number that SQL Server uses for errors raised by the user.
            return new SqlError(50000, message);
        }

        /// <summary>The declared type with its precision and scale, from the base column of a result column.</summary>
        private static string DeclaredType(Session session, System.Data.DataRow schemaRow)
        {
            string table = schemaRow["BaseTableName"] as string;
            string column = schemaRow["BaseColumnName"] as string;
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(column))
                return null;
            string catalog = schemaRow.Table.Columns.Contains("BaseCatalogName") ? schemaRow["BaseCatalogName"] as string : null;
            string key = (catalog ?? "main") + "." + table;
            if (!session.TableTypes.TryGetValue(key, out var columns))
            {
                columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using var cmd = session.Connection.CreateCommand();
                cmd.CommandText = $"SELECT name, type FROM pragma_table_info('{table.Replace("'", "''")}', '{(catalog ?? "main").Replace("'", "''")}')";
                using var r = cmd.ExecuteReader();
                while (r.Read())
                    columns[r.GetString(0)] = r.GetString(1);
                session.TableTypes[key] = columns;
            }
            return columns.TryGetValue(column, out var type) ? type : null;
        }

        private static ResultColumn ColumnOf(string name, string declared)
        {
            string type = (declared ?? "").ToLowerInvariant();
            var column = new ResultColumn { Name = name, Scale = 255 };
            var scale = Regex.Match(type, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
            if (scale.Success)
                column.Scale = byte.Parse(scale.Groups[1].Value);
            string baseType = Regex.Replace(type, @"\(.*$", "").Replace(" real", "").Trim();
            column.Type = baseType switch
            {
                "int" or "smallint" or "tinyint" => ColumnType.Int,
                "bigint" => ColumnType.BigInt,
                "integer" => ColumnType.Int,
                "bit" => ColumnType.Bit,
                "decimal" or "numeric" or "money" or "smallmoney" => ColumnType.Decimal,
                "float" or "real" or "double" => ColumnType.Float,
                "datetime" or "date" or "smalldatetime" or "datetime2" => ColumnType.DateTime,
                _ => ColumnType.Text
            };
            return column;
        }

        /// <summary>Fixes what the declared type leaves open from the values: integer width, decimal scale, long text.</summary>
        private static void Settle(ResultColumn column, List<object> values)
        {
            // Text that SQLite keeps as integers is an expression's number (a TEXT column keeps its values as text).
            if (column.Type == ColumnType.Text && values.Count > 0 && values.All(v => v is long))
                column.Type = ColumnType.Int;
            // Int widens to BigInt or Float according to the values it holds, so one query can
            // report different types for different data, where SQL Server takes the type from the
            // expression alone.
            if (column.Type == ColumnType.Int && values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue)))
                column.Type = ColumnType.BigInt;
            if (column.Type == ColumnType.Int && values.Any(v => v is double))
                column.Type = ColumnType.Float;
            // A decimal with no scale known from its base column takes the largest scale among its
            // values, at most 10: values 1.5 and 2.25 give 2, and no values give 0. SQL Server
            // reports the scale of the expression's type instead.
            if (column.Type == ColumnType.Decimal && column.Scale == 255)
                column.Scale = (byte)Math.Min(10, values.Select(v => (decimal.GetBits(ToDecimal(v))[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max());
            if (column.Type == ColumnType.Text)
                column.Plp = values.Any(v => v is string s && s.Length > 4000);
        }

        public static decimal ToDecimal(object value) => value switch
        {
            long l => l,
            double d => (decimal)d,
            string s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture),
            _ => Convert.ToDecimal(value, CultureInfo.InvariantCulture)
        };

        public static DateTime? ToDateTime(object value) => value switch
        {
            string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) => d,
            DateTime d => d,
            _ => null
        };

        /// <summary>Client values as SQLite keeps them: dates as sortable text, decimals as REAL, bits as 1/0.</summary>
        public static object ToSqlite(object value) => value switch
        {
            null => DBNull.Value,
            DateTime d => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            decimal m => (double)m,
            bool b => b ? 1L : 0L,
            Guid g => g.ToString(),
            _ => value
        };
    }

    public class Session : IDisposable
    {
        public string Catalog;
        public SqliteConnection Connection;
        public bool FormatOnly;
        public Dictionary<string, Dictionary<string, string>> TableTypes = new();
        /// <summary>The table variables declared (DECLARE @name TABLE), each a TEMP table tv_name.</summary>
        public HashSet<string> TableVariables = new(StringComparer.OrdinalIgnoreCase);

        public void Dispose() => Connection?.Dispose();
    }

    /// <summary>Rewrites the T-SQL the program sends into SQLite's dialect.</summary>
    public static class SqlTranslator
    {
        /// <summary>Splits a batch on semicolons outside quotes, brackets and comments.</summary>
        public static IEnumerable<string> SplitStatements(string batch)
        {
            var current = new StringBuilder();
            for (int i = 0; i < batch.Length; i++)
            {
                char c = batch[i];
                if (c == '\'' || c == '[' || c == '"')
                {
                    char end = c == '[' ? ']' : c;
                    int j = i + 1;
                    while (j < batch.Length && (batch[j] != end || (end == '\'' && j + 1 < batch.Length && batch[j + 1] == '\'' && ++j > 0)))
                        j++;
                    j = Math.Min(j, batch.Length - 1);
                    current.Append(batch, i, j - i + 1);
                    i = j;
                }
                else if (c == '-' && i + 1 < batch.Length && batch[i + 1] == '-')
                {
                    while (i < batch.Length && batch[i] != '\n')
                        i++;
                    current.Append('\n');
                }
                else if (c == ';')
                {
                    if (current.ToString().Trim().Length > 0)
                        yield return current.ToString();
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
                yield return current.ToString();
        }

        public static string FirstWord(string statement) =>
            Regex.Match(statement, @"^\s*\(?\s*(\w+)").Groups[1].Value.ToUpperInvariant();

        public static string Translate(string sql, string currentCatalog)
        {
            var literals = new List<string>();
            // String literals are set aside so the rewrites below touch only SQL text.
            sql = Regex.Replace(sql, @"(?:(?<!\w)N)?'((?:[^']|'')*)'", m =>
            {
                literals.Add("'" + DateLiteral(m.Groups[1].Value) + "'");
                return "\u0001" + (literals.Count - 1) + "\u0002";
            });

            // [db].dbo.table and db.dbo.table: the session's own catalog is "main", the others are attached.
            sql = Regex.Replace(sql, @"(\[[^\]]+\]|\w+)\.(\[dbo\]|dbo)?\.", m =>
            {
                string db = m.Groups[1].Value.Trim('[', ']');
                return db.Equals(currentCatalog, StringComparison.OrdinalIgnoreCase) ? "main." : "\"" + db + "\".";
            });
            sql = Regex.Replace(sql, @"(?<![\w\]""])(\[dbo\]|dbo)\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.(COLUMNS|TABLES|VIEWS)\b", "INFORMATION_SCHEMA_$1", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bsys\.(objects|tables|indexes)\b", "sys_$1", RegexOptions.IgnoreCase);
            // Every text compares without regard to case (below), whatever collation is named.
            sql = Regex.Replace(sql, @"\s+COLLATE\s+(?!NOCASE\b|BINARY\b|RTRIM\b)\w+", "", RegexOptions.IgnoreCase);
            // GETDATE becomes local time to the whole second, where SQL Server's datetime carries
            // milliseconds.
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%S', 'now', 'localtime')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // LENGTH counts trailing spaces, where SQL Server's LEN leaves them out ('ab  ' gives
            // 4 here and 2 there).
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", RegexOptions.IgnoreCase);
            // last_insert_rowid() is 0 before the connection's first insert and follows an insert
            // into any rowid table, where SQL Server gives null with no identity value in scope
            // and ignores tables without an identity column.
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Top(sql);
            sql = Conversions(sql);
            sql = Concatenation(sql);
            sql = CaseInsensitive(sql);
            if (Regex.IsMatch(sql, @"^\s*(CREATE\s+TABLE|ALTER\s+TABLE\s+\S+\s+ADD)\b", RegexOptions.IgnoreCase))
            {
                sql = Regex.Replace(sql, @"\b(big)?int\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?(\s+PRIMARY\s+KEY)?",
                    "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
                // Text compares without regard to case, as under SQL Server's CI collations.
                sql = Regex.Replace(sql, @"(?<![\[\w""])(n?varchar|n?char|n?text)\b(?![\]""])(\s*\(\s*(\d+|max)\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
                // A decimal column keeps REAL affinity (the word "real" in its type), so a whole number in it divides as a decimal.
                sql = Regex.Replace(sql, @"(?<![\[\w""])(decimal|numeric|money|smallmoney)\b(?![\]""])", "$1 real", RegexOptions.IgnoreCase);
            }

            return Regex.Replace(sql, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>'yyyyMMdd', 'yyyy-MM-dd' and either with ' HH:mm:ss' become the stored form 'yyyy-MM-dd HH:mm:ss'.</summary>
        private static string DateLiteral(string text)
        {
            var m = Regex.Match(text, @"^(1[89]\d\d|2\d\d\d)-?(0[1-9]|1[0-2])-?(0[1-9]|[12]\d|3[01])(?:[ T](\d\d):(\d\d)(?::(\d\d))?)?$");
            if (!m.Success)
                return text;
            string time = m.Groups[4].Success ? $"{m.Groups[4].Value}:{m.Groups[5].Value}:{(m.Groups[6].Success ? m.Groups[6].Value : "00")}" : "00:00:00";
            return $"{m.Groups[1].Value}-{m.Groups[2].Value}-{m.Groups[3].Value} {time}";
        }

        /// <summary>
        /// CONVERT(type, x[, style]) and CAST(x AS type): text of a date in the style's form (120/121, 23, 102, 103, 104,
        /// 112, 8/108; cut to the length given), datetime from text or from a number of days since 1900-01-01, and numbers.
        /// </summary>
        private static string Conversions(string sql)
        {
            var call = new Regex(@"\b(CONVERT|CAST|DATEADD|DATEDIFF|DATEPART|YEAR|MONTH|DAY)\s*\(", RegexOptions.IgnoreCase);
            // From the last call back, so a call's arguments are converted before it and no output is read again.
            for (int limit = sql.Length; call.Matches(sql[..limit]).LastOrDefault() is Match m; limit = m.Index)
            {
                var args = Arguments(sql, m.Index + m.Length, out int end);
                string function = m.Groups[1].Value.ToUpperInvariant();
                if (function is not ("CONVERT" or "CAST"))
                {
                    sql = sql[..m.Index] + DateFunction(function, args) + sql[Math.Min(end + 1, sql.Length)..];
                    continue;
                }
                string type, value, style = null;
                if (function == "CAST")
                {
                    var cast = Regex.Match(string.Join(",", args), @"^(.*)\s+AS\s+(.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    (value, type) = (cast.Groups[1].Value, cast.Groups[2].Value);
                }
                else
                    (type, value, style) = (args[0], args[1], args.Count > 2 ? args[2].Trim() : null);
                sql = sql[..m.Index] + Convert(type.Trim(), value, style) + sql[Math.Min(end + 1, sql.Length)..];
            }
            return sql;
        }

        /// <summary>DATEADD, DATEDIFF (boundaries crossed) and DATEPART with their date parts, and YEAR, MONTH and DAY.</summary>
        private static string DateFunction(string function, List<string> args)
        {
            if (function is "YEAR" or "MONTH" or "DAY")
                (function, args) = ("DATEPART", new List<string> { function, args[0] });
            // A date part not listed, such as weekday or millisecond, falls to seconds, where SQL
            // Server gives that part.
            string part = args[0].Trim().ToLowerInvariant() switch
            {
                "year" or "yy" or "yyyy" => "Y", "quarter" or "qq" or "q" => "Q", "month" or "mm" or "m" => "m", "day" or "dd" or "d" or "dayofyear" or "dy" or "y" => "d",
                "week" or "wk" or "ww" => "W", "hour" or "hh" => "H", "minute" or "mi" or "n" => "M", _ => "S"
            };
            // Week is strftime's %W, which counts weeks from the first Monday and puts earlier
            // days in week 0, where SQL Server's week 1 is the one holding 1 January.
            if (function == "DATEPART")
                return part == "Q" ? $"((CAST(strftime('%m', {args[1]}) AS INTEGER) + 2) / 3)" : $"CAST(strftime('%{part}', {args[1]}) AS INTEGER)";
            if (function == "DATEADD")
            {
                string unit = part switch { "Y" => "years", "Q" => "months", "m" => "months", "d" => "days", "W" => "days", "H" => "hours", "M" => "minutes", _ => "seconds" };
                string count = part == "Q" ? $"3 * ({args[1]})" : part == "W" ? $"7 * ({args[1]})" : $"({args[1]})";
                return $"datetime({args[2]}, ({count}) || ' {unit}')";
            }
            string from = args[1], to = args[2];
            // Quarters, weeks, hours, minutes and seconds are counted here by dividing or rounding
            // the elapsed time, where SQL Server counts boundaries crossed: 10:59 to 11:01 gives 0
            // hours here and 1 there, and March to April gives 0 quarters here and 1 there.
            return part switch
            {
                "Y" => $"(CAST(strftime('%Y', {to}) AS INTEGER) - CAST(strftime('%Y', {from}) AS INTEGER))",
                "m" or "Q" => $"((CAST(strftime('%Y', {to}) AS INTEGER) - CAST(strftime('%Y', {from}) AS INTEGER)) * 12 + CAST(strftime('%m', {to}) AS INTEGER) - CAST(strftime('%m', {from}) AS INTEGER))" + (part == "Q" ? " / 3" : ""),
                "d" or "W" => $"CAST(julianday(date({to})) - julianday(date({from})) AS INTEGER)" + (part == "W" ? " / 7" : ""),
                "H" => $"CAST(round((julianday({to}) - julianday({from})) * 24) AS INTEGER)",
                "M" => $"CAST(round((julianday({to}) - julianday({from})) * 1440) AS INTEGER)",
                _ => $"CAST(round((julianday({to}) - julianday({from})) * 86400) AS INTEGER)"
            };
        }

        /// <summary>The arguments of a call from just after its "(" to the ")" at <paramref name="end"/>.</summary>
        private static List<string> Arguments(string sql, int start, out int end)
        {
            var args = new List<string>();
            int depth = 0, from = start;
            for (end = start; end < sql.Length && !(sql[end] == ')' && depth == 0); end++)
            {
                depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                if (depth == 0 && sql[end] == ',')
                {
                    args.Add(sql[from..end]);
                    from = end + 1;
                }
            }
            args.Add(sql[from..Math.Min(end, sql.Length)]);
            return args;
        }

        private static string Convert(string type, string value, string style)
        {
            var t = Regex.Match(type, @"^(\w+)\s*(?:\(\s*(\d+|max)\s*(?:,\s*\d+\s*)?\))?$", RegexOptions.IgnoreCase);
            string name = t.Groups[1].Value.ToLowerInvariant();
            if (name is "datetime" or "date" or "smalldatetime" or "datetime2")
                return $"(CASE WHEN typeof({value}) IN ('integer','real') THEN datetime('1900-01-01', ({value}) || ' days') ELSE datetime({value}) END)";
            // CAST to INTEGER takes the leading digits of text such as '12abc' (giving 12) and
            // gives 0 for text with none, where SQL Server fails with a conversion error.
            if (name is "int" or "bigint" or "smallint" or "tinyint" or "bit")
                return $"CAST({value} AS INTEGER)";
            if (name is "decimal" or "numeric" or "float" or "real" or "money")
                return $"CAST({value} AS REAL)";
            string format = style switch
            {
                "120" or "121" => "%Y-%m-%d %H:%M:%S", "23" => "%Y-%m-%d", "102" => "%Y.%m.%d", "103" => "%d/%m/%Y",
                "104" => "%d.%m.%Y", "112" => "%Y%m%d", "8" or "108" => "%H:%M:%S", _ => null
            };
            string text = format == null ? $"CAST({value} AS TEXT)" : $"strftime('{format}', {value})";
            return int.TryParse(t.Groups[2].Value, out int length) ? $"substr({text}, 1, {length})" : text;
        }

        /// <summary>+ between text (a string, or text made by a conversion or a text function) joins it, as T-SQL does.</summary>
        private static string Concatenation(string sql)
        {
            var text = new Regex(@"^(substr|strftime|upper|lower|trim|ltrim|rtrim|replace|left|right|substring)$", RegexOptions.IgnoreCase);
            var sb = new StringBuilder(sql);
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] != '+')
                    continue;
                string before = sb.ToString(0, i).TrimEnd(), after = sb.ToString(i + 1, sb.Length - i - 1).TrimStart();
                bool textBefore = before.EndsWith('\u0002') || before.EndsWith("AS TEXT)", StringComparison.OrdinalIgnoreCase);
                if (!textBefore && before.EndsWith(')'))
                {
                    int depth = 0, j = before.Length - 1;
                    for (; j >= 0; j--)
                        if ((depth += before[j] == ')' ? 1 : before[j] == '(' ? -1 : 0) == 0)
                            break;
                    textBefore = j > 0 && text.IsMatch(Regex.Match(before[..j], @"(\w+)\s*$").Groups[1].Value);
                }
                bool textAfter = after.StartsWith('\u0001') || text.IsMatch(Regex.Match(after, @"^(\w+)\s*\(").Groups[1].Value) ||
                                 Regex.IsMatch(after, @"^CAST\s*\(.*?AS TEXT\)", RegexOptions.IgnoreCase);
                // + stays addition unless one side is seen as text, so two text columns joined
                // with + are added as numbers here, with non-numeric text counting as 0, where SQL
                // Server joins them.
                if (textBefore || textAfter)
                {
                    sb.Remove(i, 1).Insert(i, "||");
                    i++;
                }
            }
            return sb.ToString();
        }

        /// <summary>UPPER(…) and LOWER(…) keep comparing without regard to case, as under SQL Server's CI collations.</summary>
        private static string CaseInsensitive(string sql)
        {
            var call = new Regex(@"\b(UPPER|LOWER)\s*\(", RegexOptions.IgnoreCase);
            for (Match m = call.Match(sql); m.Success; m = call.Match(sql, m.Index + m.Length))
            {
                int end = m.Index + m.Length, depth = 0;
                while (end < sql.Length && !(sql[end] == ')' && depth-- == 0))
                    depth += sql[end++] == '(' ? 1 : 0;
                if (end < sql.Length)
                    sql = sql.Insert(end + 1, " COLLATE NOCASE");
            }
            return sql;
        }

        /// <summary>SELECT [DISTINCT] TOP n … becomes SELECT [DISTINCT] … LIMIT n at the end of that SELECT.</summary>
        private static string Top(string sql)
        {
            var top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
            Match m;
            while ((m = top.Match(sql)).Success)
            {
                int depth = 0, end = m.Index + m.Length;
                while (end < sql.Length)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')' && depth-- == 0) break;
                    end++;
                }
                string head = "SELECT " + m.Groups[1].Value;
                string body = sql.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd();
                sql = sql.Substring(0, m.Index) + head + body + " LIMIT " + m.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }
    }
}
