/*
 * Defines one general export by name: target file, separator, date range, data source, grouping,
 * header and footer text, transfer path, encoding, and run order within an export group.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class GeneralExportHeader
    {
        public string ExportName { get; set; }
        public string FileName { get; set; }
        public string Separator { get; set; }
        public bool ShowPosition { get; set; }
        /// <summary>
        /// IgnoreStartDate and IgnoreEndDate are separate flags, one for each end of the StartDate
        /// to EndDate range.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// SQLString, ExportTable, ExportJoin, MainTable and DateField are plain strings describing
        /// the data source, and nothing here checks them against each other.
        /// </summary>
        public string SQLString { get; set; }
        public string Module { get; set; }
        public string GroupField { get; set; }
        public bool IgnoreStartDate { get; set; }
        public bool IgnoreEndDate { get; set; }
        public bool IncludeHeader { get; set; }
        public bool MergeFile { get; set; }
        public string FileHeader { get; set; }
        public string FileFooter { get; set; }
        public string FTPPath { get; set; }
        public string ExportTable { get; set; }
        public string ExportJoin { get; set; }
        public string DateField { get; set; }
        public bool Precalculate { get; set; }
        public bool ExportXML { get; set; }
        public string FileEncoding { get; set; }
        public int ExportOrder { get; set; }
        public string ExportGroup { get; set; }
        public bool DoNotExport { get; set; }
        public string StoreAsView { get; set; }
        public string ViewAlias { get; set; }
        public bool SetTransferred { get; set; }
        public string Investor { get; set; }
        public string MainTable { get; set; }
    }
}
