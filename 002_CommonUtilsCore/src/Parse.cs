/*
 * Converts loosely formatted text into numbers, booleans and dates, and on text it cannot parse it
 * mostly falls back to 0, false, today's date or null instead of throwing. It also turns values
 * back into literal text for hand-built SQL statements. The static IsSQLServer flag picks the
 * dialect for the string, date and time literals: single quotes and yyyyMMdd for SQL Server,
 * otherwise double quotes and #MM/dd/yyyy#. ParseToDatabaseString routes a value to the per-type
 * formatters by a DataColumn's DataType or by a sample object's runtime type, and
 * ParseFromDatabaseObject routes text back through the matching lenient parsers the same way.
 * Alongside these sit string helpers and reflection-based copying between objects, DataTables and
 * DataSets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonUtilsCore
{
    public static class Parse
    {
        /// <summary>
        /// Returns true only when the whole string is one or more digits or commas, so "1,234" and
        /// ",," pass while "", "12.5" and " 1" fail; a null argument makes the regex call throw.
        /// </summary>
        public static bool IsNumericOrComma(this string str)
        {
            var regex = new Regex(@"^[0-9,]+$");
            foreach (Match match in regex.Matches(str))
            {
                var val = match.Value;
            }
            return regex.IsMatch(str);
        }

        public static string desimalTegn()
        {
            var ni = new NumberFormatInfo();
            return ni.NumberGroupSeparator;
        }

        /// <summary>
        /// Null or empty gives 0. Otherwise spaces are removed, so "1 234" parses as 1234. Text
        /// that int.TryParse rejects, such as "1.5" or a value beyond the int range, also yields 0,
        /// because TryParse sets result to 0 on failure.
        /// </summary>
        public static int ParseInt(this string val)
        {
            int result = 0;
            if (string.IsNullOrEmpty(val))
            {
                return 0;
            }
            else
            {
                int.TryParse(val.Replace(" ", ""), out result);
                return result;
            }
        }

        /// <summary>
        /// "true" in any casing maps to 1, and text that still fails int.TryParse after spaces are
        /// removed returns valueIfNull, e.g. ParseInt("abc", -1) is -1. val must be non-null
        /// because ToUpper is called on it first.
        /// </summary>
        public static int ParseInt(string val, int valueIfNull)
        {
            if (val.ToUpper() == "TRUE")
            {
                return 1;
            }
            int result = valueIfNull;
            // TryParse writes 0 into result on failure, so the fallback has to be assigned again
            // here.
            if (!int.TryParse(val.Replace(" ", ""), out result))
            {
                result = valueIfNull;
            }
            return result;
        }

        /// <summary>
        /// Null or empty input returns null; anything else returns the parsed value, with 0 for
        /// text that does not parse, so "x" gives 0 rather than null.
        /// </summary>
        public static int? ParseIntOrNull(string val)
        {
            int result = 0;
            // The ?? "" keeps Replace from throwing on null before the null check below runs.
            int.TryParse((val ?? "").Replace(" ", ""), out result);
            if (val == "" || val == null)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// 64-bit counterpart of ParseInt(string, int) with a fixed fallback: "true" gives 1 and
        /// unparseable text gives 0. val must be non-null.
        /// </summary>
        public static long ParseInt64(string val)
        {
            if (val.ToUpper() == "TRUE")
            {
                return 1;
            }
            long result = 0;
            long.TryParse(val.Replace(" ", ""), out result);
            return result;
        }

        public static long ParseInt64(string val, long valueIfNull)
        {
            if (val.ToUpper() == "TRUE")
            {
                return 1;
            }
            long result = valueIfNull;
            long.TryParse(val.Replace(" ", ""), out result);
            return result;
        }

        /// <summary>
        /// Extension form that strips spaces and returns 0 for anything long.TryParse rejects. It
        /// has no null guard, which is why ParseFromDatabaseObject passes parseValue ?? "".
        /// </summary>
        public static long ParseLong(this string val)
        {
            long result = 0;
            long.TryParse(val.Replace(" ", ""), out result);
            return result;
        }

        /// <summary>
        /// Produces SQL-ready text: the unquoted word null for empty input, otherwise the number
        /// parsed and printed with the current culture and with commas turned into dots. For
        /// example, "1,5" under a comma-decimal culture becomes 1.5 and is returned as "1.5".
        /// </summary>
        public static string ParseDoubleOrNull(string val)
        {
            double result = 0;
            double.TryParse(val.Replace(" ", ""), out result);
            if (val == "" || val == null)
            {
                return "null";
            }
            else
            {
                return result.ToString().Replace(",", ".");
            }
        }

        /// <summary>
        /// Accepts both comma and dot decimals whatever the current culture, by normalising to a
        /// dot and parsing with InvariantCulture, e.g. "12,5" gives 12.5 and "1.234,56" gives
        /// 1234.56. Unparseable text gives 0.
        /// </summary>
        public static double ParseDouble(string val)
        {
            double result = 0;

            // When the first comma comes after the first dot, the dots are taken as thousands
            // separators and dropped before the comma becomes the decimal point.
            if (val.IndexOf(',') > val.IndexOf('.') && val.IndexOf('.') >= 0)
            {
                val = val.Replace(".", "");
            }

            // NumberStyles.Any also lets signs, exponents and surrounding whitespace through. A
            // failed parse resets result to 0.
            if (!double.TryParse(val.Replace(',', '.').Replace(" ", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Null or empty returns null. Other text is parsed with the current culture's separators
        /// after spaces are removed, and failure gives 0.
        /// </summary>
        public static decimal? ParseDecimalOrNull(string val)
        {
            decimal result = 0;
            decimal.TryParse(val.Replace(" ", ""), out result);
            if (val == "" || val == null)
            {
                return null;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Null gives 0. Unlike ParseDouble, this parses with the current culture's separators, so
        /// "1,5" means 1.5 only where the comma is the decimal sign. Spaces are removed first, and
        /// failure gives 0.
        /// </summary>
        public static decimal ParseDecimal(this string val)
        {
            decimal result = 0;
            if (val == null)
            {
                return 0;
            }

            decimal.TryParse(val.Replace(" ", ""), out result);
            return result;
        }

        /// <summary>
        /// Uses the same separator normalisation as ParseDouble but yields a float, so "1.234,5"
        /// gives 1234.5f and unparseable text gives 0.
        /// </summary>
        public static float ParseFloat(string val)
        {
            float result = 0;

            if (val.IndexOf(',') > val.IndexOf('.') && val.IndexOf('.') >= 0)
            {
                val = val.Replace(".", "");
            }

            if (!float.TryParse(val.Replace(',', '.').Replace(" ", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Null gives false. "true" in any case, "-1", "1" and any other non-zero integer such as "
        /// 5" give true. "false", "yes" and other non-numeric text give false.
        /// </summary>
        public static bool ParseBool(string val)
        {
            if (val == null)
            {
                return false;
            }

            int result = 0;
            // Accepting -1 as true matches the "-1" that ParseToDatabaseBool writes for true.
            if (val.ToUpper() == "TRUE" || val == "-1" || val == "1")
            {
                return true;
            }
            if (!int.TryParse(val.Replace(" ", ""), out result))
            {
                return false;
            }

            return (result != 0);
        }

        /// <summary>
        /// Applies the same truth rules as ParseBool but returns the text "True" or "False", the
        /// same strings bool.ToString produces.
        /// </summary>
        public static string ParseBoolText(string val)
        {
            if (val == null)
            {
                return "False";
            }

            int result = 0;
            if (val.ToUpper() == "TRUE" || val == "-1" || val == "1")
            {
                return "True";
            }

            if (!int.TryParse(val.Replace(" ", ""), out result))
            {
                return "False";
            }

            if (result == 0)
            {
                return "False";
            }
            else
            {
                return "True";
            }
        }

        /// <summary>
        /// Reads loose user date input and returns a DateTime without throwing on unreadable dates.
        /// Empty or null gives today, "+n" and "-n" are day offsets from today, 4, 6 or 8 bare
        /// digits get dots inserted, a trailing time after a space is cut off, and a missing year
        /// or month is filled in from today. Text that the final parse still rejects comes out as
        /// 1900-01-01.
        /// </summary>
        public static DateTime ParseDate(this string dato, string formatDato = "mm.DD.yyyy")
        {
            string dFormat = formatDato;
            string dDato = dato;

            if ((dDato ?? "") == "")
            {
                return DateTime.Today;
            }

            CultureInfo ci = CultureInfo.InvariantCulture;
            // Day
            if (dDato.Substring(0, 1) == "+")
            {
                // The offset date is written back as current-culture short date text, so the later
                // steps and the final TryParse treat it like typed input. A non-numeric value
                // after the sign makes double.Parse throw.
                dDato = DateTime.Today.AddDays(double.Parse(dDato.Substring(1).ToString())).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }

            if (dDato.Substring(0, 1) == "-")
            {
                dDato = DateTime.Today.AddDays(-double.Parse(dDato.Substring(1).ToString())).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }

            // Manuelt ddmm
            if (dDato.Length == 4 && dDato.Contains(".") == false)
            {
                // Four digits "AABB" become "AA.BB", which the year step below completes.
                dDato = dDato.Substring(0, 2) + "." + dDato.Substring(2, 2);
            }

            // Manuelt ddmmåå
            if (dDato.Length == 6 && dDato.Contains(".") == false)
            {
                // Six digits "AABBCC" become "AA.BB.CC".
                dDato = dDato.Substring(0, 2) + "." + dDato.Substring(2, 2) + "." + dDato.Substring(4, 2);
            }

            // Manuelt ddmmåååå
            if (dDato.Length == 8 && dDato.Contains(".") == false)
            {
                // Eight digits "AABBCCCC" become "AA.BB.CCCC".
                dDato = dDato.Substring(0, 2) + "." + dDato.Substring(2, 2) + "." + dDato.Substring(4, 4);
            }

            if (dDato.Contains(" "))
            {
                // Keeps only what comes before the first space, dropping a time such as "10:49".
                // Left here is the extension defined further down in this class.
                dDato = (dDato).Left((dDato).IndexOf(" "));
            }

            // Dotted text of at most five characters, such as "AA.BB", gets the current year
            // appended.
            if (dDato.Length <= 5 && dDato.Contains(".") == true)
            {
                dDato = dDato + "." + DateTime.Today.Year;
            }

            // A bare non-zero number such as "7" becomes "7.<current month>.<current year>".
            // ParseInt returns 0 for non-numeric text and for "0", which keeps both out of this
            // branch.
            if ((dDato).Contains(".") == false && (dDato).Contains("/") == false && (dDato).Contains("-") == false && ParseInt(dDato) != 0)
            {
                dDato = dDato + "." + DateTime.Today.Month + "." + DateTime.Today.Year;
            }

            // The format string only decides which separators are turned into slashes: dots and
            // dashes in the input are swapped only when the format contains that same separator.
            // Its letters play no part in the parse below.
            if (dFormat.IndexOf(".") >= 0)
            {
                dFormat = dFormat.Replace(".", "/");
                dDato = dDato.Replace(".", "/");
            }
            if (dFormat.IndexOf("-") >= 0)
            {
                dFormat = dFormat.Replace("-", "/");
                dDato = dDato.Replace("-", "/");
            }

            // Input that began with a space is empty after the time is cut off, and it falls back
            // to today here.
            if (dDato == "")
            {
                return DateTime.Today;
            }

            DateTime dt = DateTime.Today.Date;
            // The parse uses the current culture, not dFormat. On failure TryParse sets dt to
            // DateTime.MinValue, which discards the today default above.
            DateTime.TryParse(dDato.ToString(), out dt);

            // Year 1 marks a failed parse; adding 1899 years moves MinValue to 1900-01-01.
            if (dt.Year == 1)
            {
                dt = dt.AddYears(1899);
            }
            return dt;
        }

        /// <summary>
        /// Normalises the format's letter case before both parsing and formatting: Y becomes y, D
        /// becomes d, lowercase m becomes month M, then N becomes minute m. So "DD.mm.YYYY" turns
        /// into "dd.MM.yyyy". An empty format uses the current short date pattern, and empty input
        /// yields today's date formatted.
        /// </summary>
        public static string ParseDateToString(string dateString, string formatDato = "dd.MM.yyyy")
        {
            if (formatDato == "")
            {
                formatDato = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }
            formatDato = formatDato.Replace("Y", "y");
            formatDato = formatDato.Replace("D", "d");
            formatDato = formatDato.Replace("m", "M");
            formatDato = formatDato.Replace("N", "m");
            return ParseDate(dateString, formatDato).ToString(formatDato);
        }

        public static DateTime? ParseDateOrNull(string dateString, string formatDato = "dd.MM.yyyy")
        {
            if (formatDato == "")
            {
                formatDato = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            }

            // Applies the same normalisation as ParseDateToString, so ParseDate below also
            // receives the normalised format.
            formatDato = formatDato.Replace("Y", "y");
            formatDato = formatDato.Replace("D", "d");
            formatDato = formatDato.Replace("m", "M");
            formatDato = formatDato.Replace("N", "m");
            // This runs before the emptiness check, so empty input still formats today's date here
            // before null is returned.
            string dDato = ParseDateToString(dateString, formatDato);
            if ((dateString ?? "") != "")
            {
                return ParseDate(dDato, formatDato);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Parses with the given culture and treats text without an offset as local time. It
        /// returns null rather than a fallback date when parsing fails, including for null input.
        /// </summary>
        public static DateTime? ParseDateOrNull(string dateString, CultureInfo cultureInfo)
        {
            DateTime tryDateTime;
            if (DateTime.TryParse(dateString, cultureInfo, DateTimeStyles.AssumeLocal, out tryDateTime))
            {
                return tryDateTime;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the text after the last space, so a date and time separated by a space gives
        /// just the time part. Text with no space comes back whole, and null or empty gives "".
        /// </summary>
        public static string ParseTime(string dato)
        {
            string dTid = dato;
            if (string.IsNullOrEmpty(dato))
            {
                return "";
            }
            if (dTid.LastIndexOf(" ") >= 0)
            {
                dTid = dTid.Substring(dTid.LastIndexOf(" ") + 1);
            }

            return dTid;
        }

        /// <summary>
        /// Replaces whatever follows the last space in dato with the part of tid after its last
        /// space, then parses the combination with the current culture and throws on bad input.
        /// When tid contains no space, it is ignored and dato is parsed on its own.
        /// </summary>
        public static DateTime ParseDateAndTime(string dato, string tid)
        {
            string datoTid = dato;
            CultureInfo ci = CultureInfo.InvariantCulture;
            if (tid.LastIndexOf(" ") >= 0)
            {
                datoTid = (dato.LastIndexOf(" ") >= 0 ? dato.Substring(0, dato.LastIndexOf(" ")) : dato) + " " + tid.Substring(tid.LastIndexOf(" ") + 1);
            }

            return DateTime.Parse(datoTid);
        }

        /// <summary>
        /// Builds a quoted string literal for SQL text, and empty or null gives the unquoted word
        /// null. With IsSQLServer, single quotes are doubled inside single quotes, so O'Hara
        /// becomes 'O''Hara'; otherwise double quotes are doubled inside double quotes.
        /// </summary>
        public static string ParseToDatabaseStringOrNull(string val)
        {
            string qnt = "\"";
            if (IsSQLServer)
            {
                if (val == "" || val == null)
                {
                    return "null";
                }

                return "'" + val.Replace("'", "''") + "'";
            }
            else
            {
                if (val == "" || val == null)
                {
                    return "null";
                }
                return qnt + val.Replace(qnt, qnt + qnt) + qnt;
            }
        }

        /// <summary>
        /// Empty gives the word null, and text that does not parse as an int gives "0". val must be
        /// non-null because Replace runs before the check.
        /// </summary>
        public static string ParseToDatabaseIntOrNull(string val)
        {
            int result = 0;
            int.TryParse(val.Replace(" ", ""), out result);
            if (val == "" || val == null)
            {
                return "null";
            }
            else
            {
                return result.ToString();
            }
        }

        /// <summary>
        /// Helper for ParseToDatabaseString: empty text becomes null, and anything else goes
        /// through ParseLong, so non-numeric text becomes "0".
        /// </summary>
        private static string ParseToDatabaseLongOrNull(string val)
        {
            return val == "" ? "null" : ParseLong(val).ToString();
        }

        /// <summary>
        /// Writes "-1" for true and "0" for false. "true" and "false" are matched in any case;
        /// otherwise any non-zero integer counts as true and unparseable text as false. val must be
        /// non-null.
        /// </summary>
        public static string ParseToDatabaseBool(string val)
        {
            int result = 0;
            if (val.ToUpper() == "TRUE")
            {
                result = -1;
            }
            else if (val.ToUpper() == "FALSE")
            {
                result = 0;
            }
            else
            {
                int.TryParse(val.Replace(" ", ""), out result);
            }
            if (result != 0)
            {
                return "-1";
            }

            return "0";
        }

        /// <summary>
        /// Uses ParseDouble's separator handling, then prints with the current culture and turns a
        /// comma decimal into a dot, so "1.234,5" gives "1234.5".
        /// </summary>
        public static string ParseToDatabaseDouble(string val)
        {
            double result = ParseDouble(val);
            return result.ToString().Replace(",", ".");
        }

        /// <summary>
        /// Null is treated as "0". The text is parsed with the current culture after spaces are
        /// removed, failure gives "0", and commas in the printed result become dots.
        /// </summary>
        public static string ParseToDatabaseDecimal(string val)
        {
            if (val == null)
            {
                val = "0";
            }

            decimal result = 0;
            decimal.TryParse(val.Replace(" ", ""), out result);
            return result.ToString().Replace(",", ".");
        }

        /// <summary>
        /// Drops the time and writes 'yyyy-MM-dd' for SQL Server or #MM/dd/yyyy# otherwise. In a
        /// custom format string, "/" stands for the culture's date separator, which can be a dot,
        /// so dots are turned back into slashes to keep the # form.
        /// </summary>
        public static string ParseToDatabaseDateOld(DateTime val)
        {
            DateTime dt = DateTime.Today;
            DateTime.TryParse(val.ToString(), out dt);
            if (IsSQLServer)
            {
                return "'" + dt.ToString("yyyy-MM-dd").ToString().Replace(".", "-") + "'";
            }
            else
            {
                return "#" + dt.ToString("MM/dd/yyyy").ToString().Replace(".", "/") + "#";
            }
        }

        /// <summary>
        /// Drops the time. The SQL Server form is the unseparated 'yyyyMMdd', which does not depend
        /// on date-order settings; the other dialect gets #MM/dd/yyyy#, with dots restored to
        /// slashes.
        /// </summary>
        public static string ParseToDatabaseDate(this DateTime val)
        {
            DateTime dt = DateTime.Today;
            DateTime.TryParse(val.ToString(), out dt);
            if (IsSQLServer)
            {
                return "'" + dt.ToString("yyyyMMdd").ToString().Replace(".", "-") + "'";
            }
            else
            {
                return "#" + dt.ToString("MM/dd/yyyy").ToString().Replace(".", "/") + "#";
            }
        }

        /// <summary>
        /// Writes hours and minutes only, in 24-hour form, so seconds and the date are lost. In a
        /// custom format, ":" is the culture's time separator, so a dot separator is turned back
        /// into a colon.
        /// </summary>
        public static string ParseToDatabaseTime(DateTime val)
        {
            DateTime dt = DateTime.Today;
            DateTime.TryParse(val.ToString(), out dt);
            if (IsSQLServer)
            {
                return "'" + dt.ToString("HH:mm").ToString().Replace(".", ":") + "'";
            }
            else
            {
                return "#" + dt.ToString("HH:mm").ToString().Replace(".", "/") + "#";
            }
        }

        /// <summary>
        /// Writes 'yyyyMMdd HH:mm:ss' for SQL Server or #MM/dd/yyyy HH:mm:ss# otherwise. Culture
        /// separators that come out as dots are restored to slashes in the date and colons in the
        /// time.
        /// </summary>
        public static string ParseToDatabaseDateAndTime(DateTime val)
        {
            DateTime dt = DateTime.Today;
            DateTime.TryParse(val.ToString(), out dt);
            if (IsSQLServer)
            {
                return "'" + dt.ToString("yyyyMMdd").ToString().Replace(".", "-") + " " + dt.ToString("HH:mm:ss").ToString().Replace(".", ":") + "'";
            }
            else
            {
                return "#" + dt.ToString("MM/dd/yyyy").ToString().Replace(".", "/") + " " + dt.ToString("HH:mm:ss").ToString().Replace(".", ":") + "#";
            }
        }

        /// <summary>
        /// Same as ParseToDatabaseDateAndTime except that the SQL Server date part is dashed as
        /// yyyy-MM-dd.
        /// </summary>
        public static string ParseToDatabaseDateAndTimeOld(DateTime val)
        {
            DateTime dt = DateTime.Today;
            DateTime.TryParse(val.ToString(), out dt);
            if (IsSQLServer)
            {
                return "'" + dt.ToString("yyyy-MM-dd").ToString().Replace(".", "-") + " " + dt.ToString("HH:mm:ss").ToString().Replace(".", ":") + "'";
            }
            else
            {
                return "#" + dt.ToString("MM/dd/yyyy").ToString().Replace(".", "/") + " " + dt.ToString("HH:mm:ss").ToString().Replace(".", ":") + "#";
            }
        }

        /// <summary>
        /// parseObj decides the format. For a DataColumn the choice follows its DataType, and
        /// parseValue is cast straight to string, so it must be one. Any other parseObj is matched
        /// on its own runtime type, and parseValue is converted with ToString. A null parseValue
        /// gives "null", types without a case become a quoted string literal, and parseObj must be
        /// non-null.
        /// </summary>
        public static string ParseToDatabaseString(object parseValue, object parseObj)
        {
            string returValue = "null";
            if (parseValue == null)
            {
                return "null";
            }

            if (parseObj.GetType() == typeof(DataColumn))
            {
                DataColumn objDataColumn = (DataColumn)parseObj;
                if (objDataColumn.DataType == typeof(System.DateTime))
                {
                    // Dates are parsed with the current short date pattern and written through
                    // ParseToDatabaseDate, so any time part is lost.
                    returValue = ParseToDatabaseDate(ParseDate((string)parseValue, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
                }
                else if (objDataColumn.DataType == typeof(System.Int32))
                {
                    returValue = ParseToDatabaseIntOrNull((string)parseValue);
                }
                else if (objDataColumn.DataType == typeof(System.Int64))
                {
                    returValue = ParseToDatabaseLongOrNull((string)parseValue);
                }
                else if (objDataColumn.DataType == typeof(System.Double))
                {
                    returValue = ParseToDatabaseDouble((string)parseValue);
                }
                else if (objDataColumn.DataType == typeof(System.Decimal))
                {
                    returValue = ParseToDatabaseDecimal((string)parseValue);
                }
                else if (parseValue == null)
                {
                    returValue = null;
                }
                else
                {
                    returValue = ParseToDatabaseStringOrNull((string)parseValue);
                }
            }
            else
            {
                object obj = parseObj;
                if (obj.GetType() == typeof(System.DateTime))
                {
                    returValue = ParseToDatabaseDate(ParseDate(parseValue.ToString(), CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
                }
                else if (obj.GetType() == typeof(System.Int32))
                {
                    returValue = ParseToDatabaseIntOrNull(parseValue.ToString());
                }
                else if (obj.GetType() == typeof(System.Int64))
                {
                    returValue = ParseToDatabaseLongOrNull(parseValue.ToString());
                }
                else if (obj.GetType() == typeof(System.Boolean) || parseValue.GetType() == typeof(System.Boolean))
                {
                    returValue = ParseToDatabaseBool(parseValue.ToString());
                }
                else if (obj.GetType() == typeof(System.Double))
                {
                    returValue = ParseToDatabaseDouble(parseValue.ToString());
                }
                else if (obj.GetType() == typeof(System.Decimal))
                {
                    returValue = ParseToDatabaseDecimal(parseValue.ToString());
                }
                else
                {
                    returValue = ParseToDatabaseStringOrNull(parseValue.ToString());
                }
            }

            return returValue;
        }

        /// <summary>
        /// AddSeconds keeps fractional seconds, and the UTC result is then converted to the
        /// machine's local time zone, so 0 gives the epoch as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            DateTime dateTime = new(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dateTime;
        }

        /// <summary>
        /// Reverses ParseToDatabaseString's dispatch. obj only serves as a type sample, and the
        /// string is run through the matching lenient parser, so unparseable non-null text yields
        /// 0, false or 1900-01-01 rather than an exception. Types without a case get the string
        /// back unchanged. obj must be non-null.
        /// </summary>
        public static object ParseFromDatabaseObject(string parseValue, object obj)
        {
            if (obj.GetType() == typeof(System.DateTime))
            {
                return ParseDate(parseValue, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
            }
            else if (obj.GetType() == typeof(System.Int32))
            {
                return ParseInt(parseValue);
            }
            else if (obj.GetType() == typeof(System.Int64))
            {
                // ParseLong has no null guard, so the ?? "" is what makes null come back as 0.
                return ParseLong(parseValue ?? "");
            }
            else if (obj.GetType() == typeof(System.Double))
            {
                return ParseDouble(parseValue);
            }
            else if (obj.GetType() == typeof(System.Decimal))
            {
                return ParseDecimal(parseValue);
            }
            else if (obj.GetType() == typeof(System.Boolean))
            {
                return ParseBool(parseValue);
            }
            else
            {
                return parseValue;
            }
        }

        /// <summary>
        /// Normalises a value read from the database by its runtime type. DateTime, double and
        /// decimal are re-parsed from their text with the invariant culture, int and long go
        /// through ParseInt and ParseLong, anything else becomes its ToString text, and null is
        /// passed through.
        /// </summary>
        public static object ParseFromDatabaseString(object obj)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            if (obj == null)
            {
                return null;
            }
            if (obj.GetType() == typeof(System.DateTime))
            {
                if (IsSQLServer)
                {
                    return DateTime.Parse(obj.ToString(), ci); // #06/01/2007 10:49:01 AM#
                }
                else
                {
                    return DateTime.Parse(obj.ToString(), ci);
                }
            }
            else if (obj.GetType() == typeof(System.Int32))
            {
                return ParseInt(obj.ToString());
            }
            else if (obj.GetType() == typeof(System.Int64))
            {
                return ParseLong(obj.ToString());
            }
            else if (obj.GetType() == typeof(System.Double))
            {
                return double.Parse(Convert.ToString(obj, ci), ci);
            }
            else if (obj.GetType() == typeof(System.Decimal))
            {
                return decimal.Parse(Convert.ToString(obj, ci), ci);
            }
            else
            {
                // enten null eller string
                if (obj == null)
                {
                    return null;
                }
                else
                {
                    return obj.ToString();
                }
            }
        }

        public static string ParseHTML(string html)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("&aelig;", "æ");
            dict.Add("&oslash;", "ø");
            dict.Add("&aring;", "å");
            dict.Add("&nbsp;", " ");
            dict.Add("&uuml;", "ü");
            dict.Add("&auml;", "ä");
            dict.Add("&Oslash;", "Ø");
            dict.Add("&Ouml;", "Ö");
            dict.Add("&ouml;", "ö");
            dict.Add("&Auml;", "Ä");
            dict.Add("&Aring;", "Å");
            dict.Add("&#229;", "å");
            dict.Add("&#216;", "Ø");
            dict.Add("&#252;", "ü");
            dict.Add("&#248;", "ø");
            dict.Add("&#246;", "ö");
            dict.Add("&#230;", "æ");

            string returValue = html;
            foreach (var item in dict)
            {
                returValue = returValue.Replace(item.Key, item.Value);
            }

            returValue = DecodeEncodedNonAsciiCharacters(returValue);
            return returValue;
        }

        /// <summary>
        /// Replaces sFind case-insensitively as a whole word: an occurrence is skipped when a
        /// letter or digit touches it on either side. Replacing "id" with "key" turns "id, Id" into
        /// "key, key" but leaves "idx". Matches are found in the unchanged sText, and because the
        /// scan runs from the end, edits to ret never shift positions still to be visited.
        /// </summary>
        public static string Replace(string sText, string sFind, string sReplace)
        {
            int Pos = sText.Length;
            string ret = sText;
            bool boBreak = false;

            while (Pos >= 0 && (Pos = sText.LastIndexOf(sFind, Pos, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                boBreak = false;

                if (Pos > 0 && char.IsLetterOrDigit(sText[Pos - 1]))
                {
                    boBreak = true;
                }

                if (Pos + sFind.Length < sText.Length && char.IsLetterOrDigit(sText[Pos + sFind.Length]))
                {
                    boBreak = true;
                }

                if (!boBreak)
                {
                    ret = ret.Remove(Pos, sFind.Length);
                    ret = ret.Insert(Pos, sReplace);
                }
                // Moving below the match start keeps the next search from returning the same
                // occurrence. Once a match at index 0 sets Pos to -1, the loop condition ends the
                // scan.
                Pos--;
            }
            return ret;
        }

        public static string DecodeEncodedNonAsciiCharacters(this string value)
        {
            var regex = new Regex(@"\\u(?<Value>[a-fA-F0-9]{4})", RegexOptions.Compiled);
            string replaceStr = "#!#";
            string returStr = regex.Replace(
                value.Replace("\\\\", replaceStr),
                m =>
                {
                    return ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
                });

            return returStr.Replace(replaceStr, "\\\\");
        }

        /// <summary>
        /// Removes every character the current platform forbids in file names. On Windows,
        /// "a:b?.txt" becomes "ab.txt".
        /// </summary>
        public static string StripFileForIllegalCharacters(string fileName)
        {
            var newFileName = fileName;
            var invalids = new string(System.IO.Path.GetInvalidFileNameChars());
            for (int i = 0; i < invalids.Length; i++)
            {
                char c = invalids[i];
                newFileName = newFileName.Replace(c.ToString(), "");
            }
            return newFileName;
        }

        // String Management
        [System.Diagnostics.DebuggerStepThrough]
        public static string Right(this string sExpression, int length)
        {
            // Returns the last length characters, or the whole string when it is no longer than
            // length. Null gives "", length 0 gives "", and length must not be negative.
            if (sExpression == null)
            {
                return "";
            }

            if (sExpression.Length - length > 0)
            {
                return sExpression.Substring(sExpression.Length - length);
            }
            else
            {
                return sExpression;
            }
        }

        /// <summary>
        /// Returns the first length characters, or the input itself when it is no longer than
        /// length. Unlike Right, null comes back as null here.
        /// </summary>
        public static string Left(this string sExpression, int length)
        {
            if ((sExpression ?? "").Length > length)
            {
                return (sExpression ?? "").Substring(0, length);
            }
            else
            {
                return sExpression;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static string LeftBut(this string sExpression, int lengthFromRight)
        {
            // Drops lengthFromRight characters from the end, so LeftBut("file.txt", 4) is "file".
            // A string no longer than lengthFromRight comes back unchanged rather than empty.
            if (sExpression.Length > lengthFromRight)
            {
                return sExpression.Substring(0, sExpression.Length - lengthFromRight);
            }
            else
            {
                return sExpression;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static string Replace(this string sExpression, int fromPos, int toPos, string sReplaceString)
        {
            // Replaces the characters from fromPos up to but not including toPos, so
            // "abcdef".Replace(1, 3, "X") gives "aXdef". This happens only when fromPos is less
            // than toPos and toPos lies inside the string; otherwise the text is returned
            // unchanged.
            if (toPos > fromPos && fromPos < sExpression.Length && toPos < sExpression.Length)
            {
                return (fromPos > 0 ? sExpression.Substring(0, fromPos) : "") + sReplaceString + (toPos < sExpression.Length ? sExpression.Substring(toPos) : "");
            }
            else
            {
                return sExpression;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static string ToNumberString(this string sExpression)
        {
            string sVal = sExpression;
            // Empty or null becomes "0". Text is parsed as decimal with the current culture and
            // printed again, so under a dot-decimal culture "007.50" gives "7.50", since decimal
            // keeps trailing zeros. Unparseable text gives "0".
            if (sVal == "" || sVal == null)
            {
                sVal = "0";
            }

            decimal decVal = 0;
            decimal.TryParse(sVal, out decVal);
            return decVal.ToString();
        }

        public static decimal ToDecimal(this string sExpression)
        {
            string sVal = sExpression;
            // Follows the same rules as ToNumberString but returns the decimal itself: empty, null
            // and unparseable text give 0.
            if (sVal == "" || sVal == null)
            {
                sVal = "0";
            }

            decimal decVal = 0;
            decimal.TryParse(sVal, out decVal);
            return decVal;
        }

        public static T CloneObject<T>(this object source)
        {
            return Activator.CreateInstance<T>();
        }

        //---------------------------------------------------------------------------
        // Split String
        //---------------------------------------------------------------------------
        public static string[] Split
            (
                string expression,
                string delimiter,
                string qualifier,
                bool ignoreCase,
                bool removeQualifier,
                bool tryRegEx
            )
        {

            // With tryRegEx, the text is split at every delimiter followed by an even number of
            // qualifiers, meaning one outside a qualified section. Splitting a,"b,c",d on commas
            // with a double-quote qualifier gives a, "b,c" and d, and removeQualifier then strips
            // the quotes. The qualifier is placed inside character classes, so it is treated as a
            // single character.
            string[] strReturn = { "" };

            if (tryRegEx)
            {

                string pattern = String.Format( // Split on hardcoded delimiter, if qualifier is not present
                    "{0}(?=(?:[^{1}]*{1}[^{1}]*{1})*(?![^{1}]*{1}))",
                    Regex.Escape(delimiter),
                    Regex.Escape(qualifier));

                RegexOptions opts = RegexOptions.Multiline | RegexOptions.Compiled;

                // IgnoreCase only matters when the delimiter or qualifier contains letters.
                if (ignoreCase)
                {
                    opts |= RegexOptions.IgnoreCase;
                }

                Regex re = new Regex(pattern, opts);
                strReturn = re.Split(expression);

                if (removeQualifier)
                {
                    for (int ii = 0; ii < strReturn.Length; ii++)
                    {
                        strReturn[ii] = strReturn[ii].Replace(qualifier, "");
                    }
                }

                return strReturn;

            }

            if (expression == "")
            {
                return new string[] { "" };
            }

            int pos = 0;
            int containsAtPosition;
            bool unBalanced = false;

            containsAtPosition = expression.IndexOf(delimiter, pos);

            string rightChar = Right(delimiter, 1);

            while (containsAtPosition > pos && !unBalanced)
            {


                string endQualifier = "]";

                if (rightChar == "[")
                {
                    endQualifier = "]";
                }

                if (rightChar == "(")
                {
                    endQualifier = ")";
                }

                if (rightChar == "{")
                {
                    endQualifier = "}";
                }

                if (rightChar == "\"")
                {
                    endQualifier = "\"";
                }

                pos = containsAtPosition;
                containsAtPosition = expression.IndexOf(endQualifier, pos + 1);

            }
            return strReturn;

        }

        /// <summary>
        /// Splits on commas outside double-quoted sections, using the same look-ahead as Split,
        /// then removes every double quote. So a,"b,c",d gives a, b,c and d, and a doubled ""
        /// inside a field disappears as well.
        /// </summary>
        public static string[] SplitCSVText(string splitText)
        {
            var regex = new Regex(@",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");
            var spliter = regex.Split(splitText);
            for (int i = 0; i < spliter.Length; i++)
            {
                spliter[i] = spliter[i].Replace("\"", "");
            }
            return spliter;
        }

        /// <summary>
        /// Finds the first "fieldName": key at or after the 1-based fromPos and returns the raw
        /// text of its value without parsing the JSON. With start and end quotes, the value is the
        /// text between them. With empty quote strings, it runs up to the next ], comma or },
        /// including any whitespace after the colon. A missing key or value gives "".
        /// </summary>
        public static string JSonFieldValue(ref string jSonString, int fromPos, string fieldName, string startQuoteStr, string endQuoteStr)
        {
            if (fromPos < 1)
            {
                fromPos = 1;
            }
            int startPos = fromPos - 1;
            int fromPosition = fromPos - 1;
            int toPosition = fromPos;
            string IpTofind;
            string ReturValue = "";
            char[] dlmtChars = { ']', ',', '}' };

            if (jSonString == "")
            {
                return "";
            }

            IpTofind = "\"" + fieldName + "\":";

            startPos = jSonString.IndexOf(IpTofind, fromPosition);
            // IndexOf returns -1 when the key is absent, which fails this test and leaves the
            // empty result.
            if (startPos >= fromPosition)
            {
                startPos = startPos + IpTofind.Length;

                if (startQuoteStr == "")
                {
                    fromPosition = startPos;
                }
                else
                {
                    fromPosition = jSonString.IndexOf(startQuoteStr, startPos);
                }

                if (fromPosition > 0)
                {
                    if (endQuoteStr == "")
                    {
                        // Find first deliter char
                        toPosition = jSonString.IndexOfAny(dlmtChars, fromPosition + 1);
                    }
                    else
                    {
                        toPosition = jSonString.IndexOf(endQuoteStr, fromPosition + 1);
                    }

                    if (toPosition > fromPosition)
                    {
                        // In {"name":"Bob","age":5} with quote strings, the key ends at 8, the
                        // quotes sit at 8 and 12, and Substring(9, 3) gives Bob. For "age" without
                        // quotes, the value starts at 20, the } is at 21, and Substring(20, 1)
                        // gives 5.
                        ReturValue = jSonString.Substring(fromPosition + startQuoteStr.Length, toPosition - fromPosition - endQuoteStr.Length);
                    }
                }
            }
            return ReturValue;
        }
        /// <summary>
        /// Deserialises with Json.NET into valueType. JSON nulls are skipped so target members keep
        /// their defaults, JSON members with no matching property are ignored, and objects are
        /// created fresh rather than merged into existing ones. Malformed JSON makes Deserialize
        /// throw.
        /// </summary>
        public static object JsonToObject(string jsonText, System.Type valueType)
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
            serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
            serializer.MissingMemberHandling = MissingMemberHandling.Ignore;
            serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            JsonTextReader reader = new JsonTextReader(new StringReader(jsonText));
            var returValue = serializer.Deserialize(reader, valueType);
            reader.Close();
            return returValue;
        }

        public static string[] JsonToVar(string jsonText, string jSonVariable)
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate;
            jsonSettings.MaxDepth = 6;
            jsonText = jsonText.Replace("while(true);", "");
            string startTag = "/\x2a 0;\r\n";
            string endTag = "\r\n/\x2a */";

            jsonText = jsonText.Replace(startTag, "");
            jsonText = jsonText.Replace(endTag, "");

            JObject jsonObj = JObject.Parse(jsonText);
            var first = (string)jsonObj["events"];

            var second = (string)jsonObj["events"][0];
            var objArray = JArray.Parse(jsonObj["events"].ToString());

            return new string[] { "" };
        }

        /// <summary>
        /// Copies each public property of the source's runtime type to the destination property of
        /// the same name, matched case-sensitively. A non-empty changedColumns limits the copy to
        /// those names. A null destination is returned as it is, and the source must be non-null.
        /// </summary>
        public static Y CloneObject<T, Y>(this T sourceObj, Y destObj, IList<string> changedColumns = null)
        {
            if (destObj == null)
            {
                return destObj;
            }


            foreach (var pS in sourceObj.GetType().GetProperties())
            {
                // A property that is missing on the destination, read-only or of an incompatible
                // type throws, and the empty catch skips just that property so the rest are still
                // copied.
                try
                {
                    if (changedColumns == null || changedColumns.Count == 0 || changedColumns.Contains(pS.Name))
                    {
                        PropertyInfo info = destObj.GetType().GetProperty(pS.Name);
                        PropertyInfo infoS = sourceObj.GetType().GetProperty(pS.Name);
                        info.SetValue(destObj, infoS.GetValue(sourceObj, null), null);
                    }
                }
                catch
                {
                }
            }
            return destObj;
        }

        /// <summary>
        /// Builds one T per row, filling each public property from the column of the same name
        /// through Convert.ChangeType. A missing column, a DBNull value or a failed conversion
        /// leaves that property at its default, because the inner catch swallows the error.
        /// Convert.ChangeType does not accept Nullable targets, so nullable properties stay null.
        /// </summary>
        public static List<T> DataTableToList<T>(this DataTable table) where T : class, new()
        {
            try
            {
                var list = new List<T>();

                foreach (var row in table.AsEnumerable())
                {
                    var obj = new T();

                    foreach (var pS in obj.GetType().GetProperties())
                    {
                        try
                        {
                            PropertyInfo info = obj.GetType().GetProperty(pS.Name);
                            info.SetValue(obj, Convert.ChangeType(row[pS.Name], info.PropertyType), null);
                        }
                        catch
                        {
                        }
                    }

                    list.Add(obj);
                }

                return list;
            }
            catch
            {
                // A failure outside the per-property step, such as a null table, makes the method
                // return null instead of throwing.
                return null;
            }
        }

        // Description:
        //    This function will take an input generic list (IList) object and convert it to
        //    a dataset with a single datatable!  Note that with version of this code, the 
        //    datatable columns have static datatypes, for which those types are obtained from
        //    the first list item, which means that all other items in the list for a given column
        //    MUST have the same type!!  This means that, while converting a heterogeneous list
        //    into a dataset may work with this code, the target columns must all be of type string
        //    to be safe!!!

        public static DataSet ToDataSet<T>(this IList<T> list, string tableName)
        {
            // Column types come from the declared public properties of T rather than from the list
            // items, so an empty list still yields a table with all columns and no rows.
            Type elementType = typeof(T);
            DataSet ds = new DataSet(tableName);
            DataTable t = new DataTable(tableName);
            ds.Tables.Add(t);

            //add a column to table for each public property on T
            foreach (var propInfo in elementType.GetProperties())
            {
                // A Nullable<X> property becomes a column of X, since a DataTable column cannot be
                // typed as Nullable; null values are stored as DBNull below.
                Type ColType = Nullable.GetUnderlyingType(propInfo.PropertyType) ?? propInfo.PropertyType;

                t.Columns.Add(propInfo.Name, ColType);
            }

            //go through each property on T and add each value to the table
            foreach (T item in list)
            {
                DataRow row = t.NewRow();

                foreach (var propInfo in elementType.GetProperties())
                {
                    // DataRow stores missing values as DBNull.Value, so a null property value is
                    // converted to it here.
                    row[propInfo.Name] = propInfo.GetValue(item, null) ?? DBNull.Value;
                }

                t.Rows.Add(row);
            }

            return ds;
        }

        /// <summary>
        /// Shared mutable switch read by the SQL literal formatters: true gives single-quoted
        /// strings and yyyyMMdd dates, false gives double-quoted strings and #-delimited dates. As
        /// a static field, a change affects every caller in the process.
        /// </summary>
        public static bool IsSQLServer = true;
    }
}
