/*
 * Carries an export's outcome in settable properties; a new instance starts with empty name and
 * message, zero counts and a false success flag.
 */
using System;
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class GeneralExportResult
    {
        public string ExportName { get; set; }
        public string ExportMessage { get; set; }

        public int ExportedLines { get; set; }

        public int RejectedLines { get; set; }

        public bool ExportOK { get; set; }

        /// <summary>
        /// Null after construction, as is ExportSQL, since the constructor sets neither.
        /// </summary>
        public DateTime? ExportDate { get; set; }

        public string ExportSQL { get; set; }

        public GeneralExportResult() {

            ExportName = "";
            ExportMessage = "";
            ExportOK = false;

            ExportedLines = 0;
            RejectedLines = 0;
        }
    }
}
