/*
 * Holds the settings for one import definition: where the data comes from (a file, or a database
 * table or query), how to read it, where to write it, and which rows to select or exclude.
 * SourceTypes lists the exact strings used to name a source kind.
 */
using System;
using Dapper.Contrib.Extensions;


namespace BusinessBaseCore.Models
{
    public class GeneralImportHeader
    {

        public string ImportSet { get; set; }
        public string SourceType { get; set; }
        public string SourceFileName { get; set; }
        /// <summary>
        /// Whether the source file starts with a header line; ImportFromLine is nullable, so it can
        /// be left unset.
        /// </summary>
        public bool SourceFileHasHeader { get; set; }
        public string DecimalSeparator { get; set; }
        public int? ImportFromLine { get; set; }
        public string SourceServer { get; set; }
        public string SourceDatabase { get; set; }
        public bool SourceIsTable { get; set; }
        public string SourceTable { get; set; }
        public string SourceQuery { get; set; }
        public string DestinationType { get; set; }
        public string InvestorLinkFileName { get; set; }
        public string DestinationDatabase { get; set; }
        public string DestinationTableName { get; set; }
        public string ImportCriteria { get; set; }
        public string SourceUser { get; set; }
        public string SourcePassword { get; set; }
        public bool SourceTrustedConnection { get; set; }
        public string ImportType { get; set; }
        public bool CreateDestinationTable { get; set; }
        public bool OverwriteDestinationTable { get; set; }
        public bool InsertTableDirect { get; set; }
        /// <summary>
        /// ChangeDate is not nullable and holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime ChangeDate { get; set; }
        public string ReferenceField { get; set; }
        public string SourceSeparator { get; set; }
        /// <summary>
        /// StartDate and EndDate are nullable, while UseStartDate and UseEndDate are Int16 values
        /// rather than bools.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string LogFile { get; set; }
        public bool IncompleteSet { get; set; }
        public string XMLFile { get; set; }
        public string XSLTFile { get; set; }
        public int? ImportOrder { get; set; }
        public string ImportGroup { get; set; }
        public Int16 UseStartDate { get; set; }
        public Int16 UseEndDate { get; set; }
        public string DateField { get; set; }
        public int? FTPSettingID { get; set; }
        public string FTPFile { get; set; }
        public string DeleteField { get; set; }
        public string ValueForDeleting { get; set; }
        public string BackupCatalog { get; set; }
        public string SourceFileCharset { get; set; }
        public string MoveToFolder { get; set; }
        public string FileMask { get; set; }
        public bool ReadOnlyLastFile { get; set; }
        public bool DoNotOverwrite { get; set; }
        public bool DoNotAdd { get; set; }
        public string ExceptionCriteria { get; set; }
    }

    /// <summary>
    /// Source kind names are public static fields, not constants or readonly, so they can be
    /// reassigned at run time. An ordinal comparison against SourceType must match the text
    /// exactly, including spaces and casing.
    /// </summary>
    public static class SourceTypes
    {
        public static string TextFile = "Text File";
        public static string XMLFile = "XML File";
        public static string ExcelFile = "Excel File";
        public static string Database = "Database";

    }


    
}
