/*
 * Carries the outcome of an import: line counts for imported, failed and rejected lines, a
 * message, a success flag, an optional date and SQL text.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class GeneralImportResult
    {
        public string ImportMessage { get; set; }
        public int ImportedLines { get; set; }
        public int FailedLines { get; set; }
        public int RejectedLines { get; set; }
        public bool ImportOK { get; set; }
        public DateTime? ImportDate { get; set; }
        public string ImportSQL { get; set; }

        /// <summary>
        /// A new result starts as not OK, with all counts at zero and an empty message; ImportDate
        /// and ImportSQL stay null.
        /// </summary>
        public GeneralImportResult()
        {
            ImportMessage = "";
            ImportOK = false;
            ImportedLines = 0;
            FailedLines = 0;
            RejectedLines = 0;
        }
    }
}
