// Stand-in for SQL Server: T-SQL's way of reading rows from an XML file. A table variable (DECLARE @t TABLE) is a
// TEMP table; OPENROWSET(BULK 'file', SINGLE_BLOB) gives the file's text as BulkColumn and TRY_CAST(... AS XML)
// leaves it as it is; FROM t AS a CROSS APPLY a.col.nodes('path') AS n(c) becomes a TEMP table of the nodes that the
// path selects in each row's XML, one row a node, and c.value('path', 'type') the text that the path selects in that
// node. Namespaces (WITH XMLNAMESPACES) are dropped: paths are read by local names.
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class XmlQueries
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>The statement in the forms above rewritten; "" when it is done here; the statement itself when it has none of them.</summary>
        public static string Rewrite(Session session, string statement)
        {
            var connection = session.Connection;
            if (Regex.IsMatch(statement, @"^\s*SET\s+DATEFORMAT\s+\w+\s*$", Options))
                return "";
            var declare = Regex.Match(statement, @"^\s*DECLARE\s+@(\w+)\s+TABLE\s*\((.*)\)\s*$", Options);
            if (declare.Success)
            {
                var columns = Regex.Split(declare.Groups[2].Value, @",(?![^(]*\))").Select(c => c.Trim().Split(' ')[0]);
                Catalog.Run(connection, $"DROP TABLE IF EXISTS temp.tv_{declare.Groups[1].Value}; CREATE TEMP TABLE tv_{declare.Groups[1].Value} ({string.Join(", ", columns)})");
                session.TableVariables.Add(declare.Groups[1].Value);
                return "";
            }
            foreach (string table in session.TableVariables)
                statement = Regex.Replace(statement, $@"@{table}\b", "temp.tv_" + table, RegexOptions.IgnoreCase);
            statement = Regex.Replace(statement, @"OPENROWSET\s*\(\s*BULK\s+'((?:[^']|'')*)'\s*,\s*SINGLE_\w+\s*\)", m =>
                "(SELECT '" + File.ReadAllText(m.Groups[1].Value.Replace("''", "'")).Replace("'", "''") + "' AS BulkColumn)", Options);
            statement = Regex.Replace(statement, @"TRY_CAST\s*\(((?:[^()]|\((?:[^()]|\([^()]*\))*\))*?)\s+AS\s+XML\s*\)", "$1", Options);
            statement = Regex.Replace(statement, @"TRY_CAST\s*\(", "CAST(", Options);
            statement = Regex.Replace(statement, @"^\s*WITH\s+XMLNAMESPACES\s*\((?:[^()']|'[^']*')*\)\s*", "", Options);
            var apply = Regex.Match(statement, @"FROM\s+(\S+)\s+AS\s+(\w+)\s+CROSS\s+APPLY\s+\2\.(\w+)\.nodes\s*\(\s*'([^']*)'\s*\)\s+AS\s+(\w+)\s*\(\s*(\w+)\s*\)", Options);
            if (!apply.Success)
                return statement;
            string nodes = "nodes_" + apply.Groups[6].Value;
            Catalog.Run(connection, $"DROP TABLE IF EXISTS temp.{nodes}; CREATE TEMP TABLE {nodes} ({apply.Groups[6].Value})");
            using (var read = connection.CreateCommand())
            {
                read.CommandText = $"SELECT {apply.Groups[3].Value} FROM {apply.Groups[1].Value}";
                using var rows = read.ExecuteReader();
                while (rows.Read())
                    foreach (var node in LocalNames(rows.GetString(0)).XPathSelectElements(Path(apply.Groups[4].Value)))
                    {
                        using var insert = connection.CreateCommand();
                        insert.CommandText = $"INSERT INTO temp.{nodes} VALUES ($node)";
                        insert.Parameters.AddWithValue("$node", node.ToString());
                        insert.ExecuteNonQuery();
                    }
            }
            connection.CreateFunction("xml_value", (string xml, string path) =>
                xml == null ? null : (XElement.Parse(xml).XPathEvaluate(Path(path)) as IEnumerable<object>)?.OfType<XText>().FirstOrDefault()?.Value);
            statement = statement[..apply.Index] + $"FROM temp.{nodes} AS {apply.Groups[5].Value}" + statement[(apply.Index + apply.Length)..];
            return Regex.Replace(statement, $@"\b{apply.Groups[6].Value}\.value\s*\(\s*'([^']*)'\s*,\s*'[^']*'\s*\)", "xml_value(" + apply.Groups[6].Value + ", '$1')", Options);
        }

        private static string Path(string path) => Regex.Replace(path, @"\b\w+:(?=\w)", "");

        private static XDocument LocalNames(string xml)
        {
            var document = XDocument.Parse(xml);
            foreach (var element in document.Descendants())
            {
                element.Name = element.Name.LocalName;
                element.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            }
            return document;
        }
    }
}
