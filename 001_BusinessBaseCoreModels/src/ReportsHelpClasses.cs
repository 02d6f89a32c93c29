/*
 * Gives report settings their fixed strings: orientation names, list and page type names, and
 * output choices, each as display text and as a short code, with a dictionary from text to code.
 * All fields are public static and not readonly, so an assignment anywhere changes them for all
 * callers.
 */
using System.Collections.Generic;
using System.Linq;

namespace BusinessBaseCore.Models
{
    public class ReportOrientation
    {
        public static string OrientationNone = "";
        public static string OrientationLandscape = "Landscape";
        public static string OrientationPortrait = "Portrait";
        public static string OrientationPrintLandscape = "Print Landscape";
        public static string OrientationPrintPortrait = "Print Portrait";
        public static string OrientationControlPanel = "Selected from Control Panel";
        public static string OrientationDependOnSize = "Automatic (Depend on Size)";
    }

    public class ReportTypes
    {
        public static string ListReport = "List Report";
        public static string PageReport = "Page Report";

        /// <summary>
        /// Returns ListReport only for exactly "1". Any other input, including "2", an empty string
        /// or null, gives PageReport.
        /// </summary>
        public static string TypeName(string typeNumber)
        {
            if (typeNumber == "1")
                return ListReport;
            else
                return PageReport;
        }
    }

    public class ReportOutput
    {
        public static string PrinterText = "Output to printer";
        public static string HTMLText = "Output to HTML";
        public static string TextfileText = "Output to Text file";
        public static string ExcelText = "Output to Excel";
        public static string WordText = "Output to Word";
        public static string XMLText = "Output to XML";

        public static string PrinterCode = "Printer";
        public static string HTMLCode = "HTML";
        public static string TextfileCode = "Textfile";
        public static string ExcelCode = "Excel";
        public static string WordCode = "Word";
        public static string XMLCode = "XML";

        /// <summary>
        /// Static initializers run in textual order, so the text and code fields above are already
        /// set when this dictionary is built. Reassigning those fields later does not change its
        /// keys or values. Its keys are the display texts, so finding a code needs the full text,
        /// and an unknown text passed to the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> ReportOutputDictionary = new Dictionary<string, string>
        {
            { PrinterText, PrinterCode},
            { HTMLText, HTMLCode},
            { TextfileText, TextfileCode},
            { ExcelText, ExcelCode},
            {WordText, WordCode },
            {XMLText, XMLCode }
        };
    }
}
