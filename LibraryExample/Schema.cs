// The library example's schema jobs (D1-D2 of ../shared/JOBS.md): the caller's part only, each call's answer printed.
// D1 hands DatabaseRepository.RunUpdate a small model built from 005's types.
using System.Data;
using BusinessBaseCore.Models;
using Dapper;
using DatabaseDefinitionCore;
using DBConnectionCore;
using DBUpdateCore;

namespace LibraryExample
{
    public static partial class Program
    {
        /// <summary>
        /// Builds a small schema model for the Total database, applies it with RunUpdate and
        /// exercises the new table, view, function and trigger. It then applies the model a second
        /// time and creates and drops a view and a table through the single-object calls.
        /// </summary>
        private static void SchemaUpdate(string symbol)
        {
            var total = DatabaseHandler.Databases.TotalBase;
            // One change stamp is passed to every table, field, index, function and trigger in the
            // model.
            const string changed = "20261201";
            // RatingAgencies is new, with five fields, a primary unique index on ShortCode and a
            // plain index on Country. Instruments only gains the RatingSource field that the view
            // joins on.
            var tables = new List<DatabaseTable>
            {
                new("Total", "RatingAgencies", new List<DatabaseField>
                {
                    new("ShortCode", DBFieldType.Text, 10, changed),
                    new("Description", DBFieldType.Text, 50, changed),
                    new("Country", DBFieldType.Text, 2, changed),
                    new("Added", DBFieldType.DateTime, 0, changed),
                    new("Weight", DBFieldType.Decimal, 0, changed, "", true),
                }, new List<DatabaseIndex>
                {
                    new("ShortCode", DBIndexAttribute.Primary | DBIndexAttribute.Unique, changed),
                    new("Country", DBIndexAttribute.None, changed),
                }, changed),
                new("Total", "Instruments", new List<DatabaseField> { new("RatingSource", DBFieldType.Text, 10, changed) }, new List<DatabaseIndex>(), changed),
            };
            // The view inner-joins Instruments.RatingSource to RatingAgencies.ShortCode, so an
            // instrument appears only once its RatingSource names a stored agency.
            var views = new List<DatabaseView>
            {
                new("RatedInstruments", "SELECT i.Symbol, i.SymbolName, a.ShortCode, a.Description FROM Instruments i INNER JOIN RatingAgencies a ON a.ShortCode = i.RatingSource", "Total", "Total"),
            };
            // The function returns an agency's Description, or the code itself when no Description
            // is found, through ISNULL.
            var functions = new List<DatabaseFunction>
            {
                new(total, "fn_RatingAgencyName", "CREATE FUNCTION dbo.fn_RatingAgencyName(@code nvarchar(10)) RETURNS nvarchar(50) AS BEGIN " +
                    "DECLARE @name nvarchar(50); SET @name = (SELECT Description FROM RatingAgencies WHERE ShortCode = @code); RETURN ISNULL(@name, @code) END", changed),
            };
            // The trigger fires after each insert or update and sets Description to ShortCode on
            // the affected rows whose Description is null.
            var triggers = new List<DatabaseTrigger>
            {
                new(total, "trg_RatingAgencies_Description", "CREATE TRIGGER trg_RatingAgencies_Description ON RatingAgencies AFTER INSERT, UPDATE AS " +
                    "UPDATE RatingAgencies SET Description = ShortCode WHERE ShortCode IN (SELECT ShortCode FROM inserted) AND Description IS NULL", changed),
            };
            var lastRepair = new DateTime(2020, 1, 1);
            // Runs the whole model through RunUpdate on the Total connector only and collects
            // every non-empty progress status. The callback sets stop to false each time, so it
            // never asks to stop, and the returned string is RunUpdate's error text.
            string Update()
            {
                var progress = new List<string>();
                string errors = DatabaseRepository.RunUpdate(new List<DataConnector> { total }, tables, views, functions, null, triggers, lastRepair,
                    (int percent, string status, out bool stop) => { stop = false; if (status != "") progress.Add(status); });
                Show("progress", progress);
                return errors;
            }

            // The catalog is captured before and after the update; the set difference of the lines
            // shows the objects the update added or changed.
            string before = Catalog(total);
            Show("RunUpdate", Update());
            string after = Catalog(total);
            Show("catalog objects added", after.Split('\n').Except(before.Split('\n')));
            // SP is inserted without a Description, so the trigger fills it with SP; MDY brings
            // its own "Moody's" and keeps it.
            total.Connection.Execute("INSERT INTO RatingAgencies (ShortCode, Country, Weight) VALUES (@ShortCode, @Country, @Weight)", new { ShortCode = "SP", Country = "US", Weight = 0.5m });
            total.Connection.Execute("INSERT INTO RatingAgencies (ShortCode, Description, Country, Weight) VALUES (@ShortCode, @Description, @Country, @Weight)",
                new { ShortCode = "MDY", Description = "Moody's", Country = "US", Weight = 0.25m });
            // Pointing the given instrument at MDY gives the view one joined row, provided that
            // symbol exists in Instruments.
            total.Connection.Execute("UPDATE Instruments SET RatingSource = @Agency WHERE Symbol = @Symbol", new { Agency = "MDY", Symbol = symbol });
            Show("RatingAgencies (the trigger fills a missing Description)", total.OpenDataTable("SELECT ShortCode, Description, Country, Weight FROM RatingAgencies ORDER BY ShortCode"));
            Show("RatedInstruments (the view)", total.OpenDataTable("SELECT * FROM RatedInstruments"));
            // Worked case: MDY has a stored Description, which is returned; XX has no row, so
            // ISNULL returns the code XX.
            Show("fn_RatingAgencyName of MDY and of XX", total.OpenDataTable("SELECT dbo.fn_RatingAgencyName('MDY') AS MDY, dbo.fn_RatingAgencyName('XX') AS XX"));

            // The same model is applied again over the already updated database.
            Show("RunUpdate again", Update());
            var again = Catalog(total).Split('\n');
            // Differences are taken both ways, lines new in the second catalog and lines gone from
            // it, so anything the rerun added, removed or altered is listed.
            Show("catalog objects changed by the second run", again.Except(after.Split('\n')).Concat(after.Split('\n').Except(again)));

            // This view comes from the separate CreateView call and is then read back with a plain
            // query.
            Show("CreateView AgencyCountries", DatabaseRepository.CreateView("AgencyCountries",
                "SELECT Country, COUNT(*) AS Agencies FROM RatingAgencies GROUP BY Country", "Total", "Total"));
            Show("AgencyCountries", total.OpenDataTable("SELECT * FROM AgencyCountries"));
            // The DataTable supplies the column definitions CreateTable is given: a non-null
            // auto-increment integer seeded at 1, a text column capped at 12 characters, a decimal
            // and a date.
            var table = new DataTable();
            var id = table.Columns.Add("AutoID", typeof(int));
            (id.AutoIncrement, id.AutoIncrementSeed, id.AllowDBNull) = (true, 1, false);
            table.Columns.Add("Code", typeof(string)).MaxLength = 12;
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("Booked", typeof(DateTime));
            // CreateTable's answer is printed with DatabaseRepository.ErrorMsg beside it, and
            // DropTable's answer is printed the same way below.
            Show("CreateTable ImportRows", DatabaseRepository.CreateTable(total, "ImportRows", table) + " " + DatabaseRepository.ErrorMsg);
            // Catalog lines for a table start with its name, so this filter picks out the new
            // table's line.
            Show("ImportRows in the catalog", Catalog(total).Split('\n').Where(l => l.StartsWith("ImportRows")));
            Show("DropTable ImportRows", DatabaseRepository.DropTable(total, "ImportRows") + " " + DatabaseRepository.ErrorMsg);
            Show("GetDatabaseTableList has ImportRows", DatabaseRepository.GetDatabaseTableList("Total").Contains("ImportRows"));
        }

        /// <summary>The catalog's tables (fields and indexes, as 005 DBInfo reads them), views and other objects, a line each.</summary>
        private static string Catalog(DataConnector conn)
        {
            // DBInfo reads the tables and views from the connection; scalar functions (FN) and
            // triggers (TR) come from a sysobjects query.
            var info = new DBInfo();
            // Each table becomes one line. Size is shown only when non-zero, precision and scale
            // only when scale is non-zero, and NOT NULL when Nullable is "NO". A non-nullable text
            // field of size 10 prints as its DataType followed by (10) NOT NULL, and indexes
            // follow as "; index" parts with their fields joined by +.
            var lines = info.GetTables(conn.Connection).Select(t => t.Name + ": " +
                string.Join(", ", t.Fields.Select(f => $"{f.Name} {f.DataType}{(f.Size != 0 ? "(" + f.Size + ")" : "")}{(f.Scale != 0 ? $"({f.Precision},{f.Scale})" : "")}{(f.Nullable == "NO" ? " NOT NULL" : "")}")) +
                string.Concat(t.Indexes.Select(i => $"; index {i.Name} ({string.Join("+", i.Fields)}){(i.Primary ? " primary" : "")}{(i.Unique ? " unique" : "")}{(i.Clustered ? " clustered" : "")}")))
                .Concat(info.GetViews(conn.Connection).Select(v => "view " + v.Name))
                .Concat(conn.OpenDataTable("SELECT name, xtype FROM sysobjects WHERE xtype IN ('FN', 'TR')").Rows.Cast<DataRow>().Select(r => r["xtype"] + " " + r["name"]));
            // Ordinal sorting makes the order independent of culture and of the order the catalog
            // returns, so two snapshots can be compared line by line.
            return string.Join("\n", lines.OrderBy(l => l, StringComparer.Ordinal));
        }

        /// <summary>
        /// Prints what DatabaseRepository's schema-reading calls answer for one Total table, next
        /// to DBInfo's own reading. It then prints the value-reading calls on Instruments and the
        /// effect of RunDatabaseScript.
        /// </summary>
        private static void SchemaReading(string table)
        {
            Show("GetDatabaseFieldNames " + table, DatabaseRepository.GetDatabaseFieldNames("Total", table));
            Show("GetDatabaseFieldList " + table, DatabaseRepository.GetDatabaseFieldList("Total", table));
            Show("GetDatabaseFieldList " + table + " date fields", DatabaseRepository.GetDatabaseFieldList("Total", table, true));
            var fields = DatabaseRepository.GetDatabaseFieldDictionary("Total", table);
            Show("GetDatabaseFieldDictionary " + table, fields.Select(f => f.Key + " " + f.Value.Name));
            // A table with no field names yields an empty field name, and GetFieldType's result is
            // read through ?. so a null answer prints as null.
            string first = DatabaseRepository.GetDatabaseFieldNames("Total", table).FirstOrDefault() ?? "";
            Show("GetFieldType " + table + "." + first, DatabaseRepository.GetFieldType("Total", table, first)?.Name);
            var tableInfo = new DBInfo().GetTables(DatabaseHandler.Databases.TotalBase.Connection);
            Show("GetDatabaseTableList Total", DatabaseRepository.GetDatabaseTableList("Total"));
            // Only the count is printed when views are included.
            Show("GetDatabaseTableList Total with views", DatabaseRepository.GetDatabaseTableList("Total", true).Count);
            Show("DBInfo " + table, tableInfo.Where(t => t.Name == table).SelectMany(t => t.Fields.Select(f => f.ToString())
                .Concat(t.Indexes.Select(i => $"index {i.Name} ({string.Join("+", i.Fields)}){(i.Primary ? " primary" : "")}{(i.Unique ? " unique" : "")}"))));
            Show("GetFieldValueList Instruments.CurrencyCode", DatabaseRepository.GetFieldValueList<string>("Total", "Instruments", "", "CurrencyCode", "", "CurrencyCode"));
            // The filter argument keeps only Stocks rows, and each Symbol is paired with its
            // SymbolName.
            Show("GetFieldValueList Instruments.Symbol : SymbolName", DatabaseRepository.GetFieldValueList<string>("Total", "Instruments", "Module='Stocks'", "Symbol", "SymbolName", "Symbol"));
            Show("GetFieldValueDictionary Instruments", DatabaseRepository.GetFieldValueDictionary("Total", "Instruments", "", "Symbol", "SymbolName", "Symbol", true));
            Show("GetFieldValue SQL", DatabaseRepository.GetFieldValue("Total", "SELECT COUNT(*) AS Instruments FROM Instruments", "Instruments"));
            // In table form the table, the expression and the where clause are passed separately;
            // here they ask for the highest Symbol among NOK instruments.
            Show("GetFieldValue table form", DatabaseRepository.GetFieldValue("Total", "Instruments", "MAX(Symbol)", "CurrencyCode='NOK'"));
            Show("RunDatabaseScript", DatabaseRepository.RunDatabaseScript());
            // AssetClass is read again after RunDatabaseScript so that its effect on Instruments
            // shows.
            Show("Instruments.AssetClass after RunDatabaseScript", DatabaseRepository.GetFieldValueDictionary("Total", "Instruments", "", "Symbol", "AssetClass", "Symbol", true));
        }
    }
}
