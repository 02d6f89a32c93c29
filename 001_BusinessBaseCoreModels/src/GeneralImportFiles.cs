/*
 * Tracks one imported file: its import set, import date, source and moved file names, status and
 * an Imported flag. The file id and the date are nullable.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class GeneralImportFiles
    {
        public int AutoID { get; set; }
        public long? ImportFileId { get; set; }
        public string ImportSet { get; set; }
        public DateTime? ImportDate { get; set; }
        public bool Imported { get; set; }
        public string SourceFilename { get; set; }
        public string Status { get; set; }
        public string MovedFilename { get; set; }
    }
}
