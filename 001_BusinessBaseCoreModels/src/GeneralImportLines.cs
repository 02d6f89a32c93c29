/*
 * Describes one field mapping of an import. It gives a source field, found by name or by position
 * and length, an optional formula, condition and format, and the destination table, field, type
 * and position that the field feeds.
 */
using Dapper.Contrib.Extensions;

namespace BusinessBaseCore.Models
{
    public class GeneralImportLines
    {

        public int AutoID { get; set; }
        /// <summary>
        /// Links to a header by the nullable integer Ref_ImportHeader and also by the string
        /// Ref_ImportSetHeader, which has the same type as GeneralImportHeader.ImportSet.
        /// </summary>
        public int? Ref_ImportHeader { get; set; }
        public int? FieldNumber { get; set; }
        public string SourceFieldName { get; set; }
        public int? SourceFieldPos { get; set; }
        public int? SourceFieldLength { get; set; }
        public string SourceFormula { get; set; }
        public string DestinationTableName { get; set; }
        public string DestinationFieldType { get; set; }
        public string DestinationFieldName { get; set; }
        public int? DestinationFieldPos { get; set; }
        public string Condition { get; set; }
        public string DataFormat { get; set; }
        public bool RequiredInvestorLinkField { get; set; }
        public string FieldKey { get; set; }
        public bool IsDecimalField { get; set; }
        public bool IsLinkField { get; set; }
        public int? InvestorLinkFieldType { get; set; }
        public string Ref_ImportSetHeader { get; set; }
    }



}
