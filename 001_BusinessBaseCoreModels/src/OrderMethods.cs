/*
 * Pairs short order-method codes with readable names and builds a code-to-name lookup from them,
 * in the same way as DurationCodes.
 */
using System.Collections.Generic;
namespace BusinessBaseCore.Models
{
    public static class OrderMethods
    {
        /// <summary>
        /// Public static fields are assignable from anywhere; the lookup reflects their values at
        /// call time.
        /// </summary>
        public static string FileExportCode = "FILE";
        public static string FileExport = "File Export";

        public static string FIXCode = "FIX";
        public static string FIX = "FIX protocol";

        public static string WebAPICode = "API";
        public static string WebAPI = "Web API";

        public static string PrintCode = "PRINT";
        public static string Print = "Print";

        public static string MailHTMLCode = "HTML";
        public static string MailHTML = "Mail as HTML";

        public static string MailTextCode = "TEXT";
        public static string MailText = "Mail as Text";

        /// <summary>
        /// Builds a new dictionary on each call. Its first entry maps the empty code to an empty
        /// name. Duplicate code values would make the initializer throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetOrderMethods()
        {
            Dictionary<string, string> retList = new Dictionary<string, string> {
                {"","" },
                {FileExportCode, FileExport},
                {FIXCode,FIX },
                {WebAPICode,WebAPI },
                {PrintCode,Print },
                {MailHTMLCode,MailHTML },
                {MailTextCode,MailText }
            };
            return retList;
        }
    }
}
