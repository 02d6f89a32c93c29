/*
 * Adds date and investor criteria to the header's SQL and runs it on the header module's
 * connection. Each result row becomes one line, built by formatting the GeneralExportLines fields
 * in FieldNumber order through FormatField, and the text is written or appended to the header's
 * file. A missing header or a failed query returns early with only a message. Rows with an empty
 * rejecting field are counted, not written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CommonUtilsCore;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Runs the exports that a GeneralExportHeader row and its GeneralExportLines rows define: the
    /// header's SQL, limited to the dates and the investor, written as one line per row to the header's
    /// file, a field per GeneralExportLines row.
    /// </summary>
    public class GeneralExportRepository
    {
        /// <summary>
        /// Header lookup and query failures come back through ExportMessage; errors from the
        /// encoding lookup or the file write are not caught here and reach the caller.
        /// </summary>
        public GeneralExportResult RunExport(string exportName, DateTime fromDate, DateTime toDate, string investor)
        {
            var result = new GeneralExportResult { ExportName = exportName, ExportDate = DateTime.Now };
            // Quotes are doubled so the name can sit inside the SQL literals of both lookups.
            string name = (exportName ?? "").Replace("'", "''");
            var header = DatabaseHandler.Databases.ServiceBase.CreateObjectFromDatabaseTable<GeneralExportHeader>("SELECT * FROM GeneralExportHeader WHERE ExportName='" + name + "'");
            if (header == null)
            {
                result.ExportMessage = "Export " + exportName + " not found!";
                return result;
            }
            var lines = DatabaseHandler.Databases.ServiceBase.CreateListFromDatabaseTable<GeneralExportLines>("SELECT * FROM GeneralExportLines WHERE ExportName='" + name + "' ORDER BY FieldNumber");

            var criteria = new List<string>();
            // Date bounds are added only when the header names a DateField. Both are inclusive,
            // and each can be dropped on its own through IgnoreStartDate or IgnoreEndDate.
            if ((header.DateField ?? "") != "" && !header.IgnoreStartDate)
                criteria.Add(header.DateField + ">=" + Parse.ParseToDatabaseDateAndTime(fromDate));
            if ((header.DateField ?? "") != "" && !header.IgnoreEndDate)
                criteria.Add(header.DateField + "<=" + Parse.ParseToDatabaseDateAndTime(toDate));
            // A non-empty investor argument wins over the header's: argument "" with header
            // Investor A1 adds Investor='A1'.
            string exportInvestor = (investor ?? "") != "" ? investor : header.Investor ?? "";
            if (exportInvestor != "")
                criteria.Add("Investor='" + exportInvestor.Replace("'", "''") + "'");
            string sql = header.SQLString ?? "";
            // The check is textual: "SELECT * FROM T WHERE X=1" becomes "... WHERE X=1 AND
            // Investor='A1'", while SQL without " WHERE " gets " WHERE " plus the criteria.
            if (criteria.Count > 0)
                sql += (sql.ToUpper().Contains(" WHERE ") ? " AND " : " WHERE ") + string.Join(" AND ", criteria);
            result.ExportSQL = sql;

            var connection = DatabaseRepository.GetConnectionForModule(header.Module);
            DataTable table = connection.OpenDataTable(sql);
            if (table == null)
            {
                result.ExportMessage = "Export " + exportName + " failed: " + connection.ErrorMessage;
                return result;
            }

            var text = new StringBuilder();
            // The file header also needs IncludeHeader, while the footer below is written whenever
            // it is non-empty.
            if (header.IncludeHeader && (header.FileHeader ?? "") != "")
                text.AppendLine(header.FileHeader);
            foreach (DataRow row in table.Rows)
            {
                var fields = new List<string>();
                bool rejected = false;
                foreach (var line in lines)
                {
                    // A field listed in GeneralExportLines but missing from the result columns
                    // counts as DBNull, so it prints as empty.
                    object value = table.Columns.Contains(line.FieldName) ? row[line.FieldName] : DBNull.Value;
                    string options = line.Options ?? "";
                    // Empty covers DBNull, empty text and numeric zero, so an amount of 0 in a
                    // RequiredField field rejects the whole row.
                    bool empty = value == DBNull.Value || value.ToString() == "" || (IsNumber(value) && Convert.ToDecimal(value) == 0);
                    if (empty && (options.Contains(GeneralExportFieldOptions.RejectEmptyLines) || options.Contains(GeneralExportFieldOptions.RequiredField)))
                        rejected = true;
                    fields.Add(FormatField(value, line, options));
                }
                if (rejected)
                {
                    result.RejectedLines++;
                    continue;
                }
                // A null Separator joins the fields with nothing, giving fixed-width lines built
                // from FieldSize.
                text.AppendLine(string.Join(header.Separator ?? "", fields));
                result.ExportedLines++;
            }
            if ((header.FileFooter ?? "") != "")
                text.AppendLine(header.FileFooter);

            Encoding encoding = (header.FileEncoding ?? "") != "" ? Encoding.GetEncoding(header.FileEncoding) : Encoding.UTF8;
            if (header.MergeFile)
                File.AppendAllText(header.FileName, text.ToString(), encoding);
            else
                File.WriteAllText(header.FileName, text.ToString(), encoding);
            result.ExportOK = true;
            return result;
        }

        /// <summary>
        /// Only these six types count as numbers. Other numeric types, such as byte, take the text
        /// branch and never count as empty when zero.
        /// </summary>
        private static bool IsNumber(object value) => value is decimal || value is double || value is float || value is int || value is long || value is short;

        /// <summary>
        /// One field: the value with its format and options, the leading and surrounding symbols, and
        /// padded or cut to FieldSize (right-aligned when Alignment says so).
        /// </summary>
        private static string FormatField(object value, GeneralExportLines line, string options)
        {
            // LeadingSymbol is added before the FieldSize padding or cut, so it counts toward the
            // size, while StartEndSymbol wraps the sized text. Example: 12.5 with MultiplyWith100,
            // Format "0", FieldSize 6, Alignment "Right" and a quote as StartEndSymbol gives "
            // 1250" inside quotes.
            string text;
            if (IsNumber(value))
            {
                decimal amount = Convert.ToDecimal(value);
                if (options.Contains(GeneralExportFieldOptions.MultiplyWith100))
                    amount *= 100;
                if (options.Contains(GeneralExportFieldOptions.AbsoluteValue))
                    amount = Math.Abs(amount);
                var culture = options.Contains(GeneralExportFieldOptions.UsePeriodAsDecimalSymbol) ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
                text = amount.ToString(line.Format ?? "", culture);
                // Only amounts above zero get the space; zero and negative values do not.
                if (amount > 0 && options.Contains(GeneralExportFieldOptions.AddSpaceBeforePositiveAmount))
                    text = " " + text;
            }
            else if (value is DateTime date)
                text = date.ToString((line.Format ?? "") != "" ? line.Format : "yyyyMMdd", CultureInfo.InvariantCulture);
            else
                text = value == DBNull.Value ? "" : value.ToString();

            text = (line.LeadingSymbol ?? "") + text;
            if (line.FieldSize > 0)
            {
                // Text longer than FieldSize keeps its first FieldSize characters. Shorter text
                // pads on the left when Alignment starts with R, else on the right.
                text = text.Length > line.FieldSize ? text.Substring(0, line.FieldSize)
                    : (line.Alignment ?? "").StartsWith("R", StringComparison.OrdinalIgnoreCase) ? text.PadLeft(line.FieldSize) : text.PadRight(line.FieldSize);
            }
            text = (line.StartEndSymbol ?? "") + text + (line.StartEndSymbol ?? "");
            // InsertCRLF puts the line break inside the field, before the separator joins the next
            // field.
            if (options.Contains(GeneralExportFieldOptions.InsertCRLF))
                text += Environment.NewLine;
            return text;
        }
    }
}
