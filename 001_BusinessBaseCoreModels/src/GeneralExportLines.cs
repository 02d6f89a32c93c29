/*
 * Describes one field of a general export: name, position number, type, size, condition, format,
 * alignment, options text, and leading and start/end symbols. ExportName ties it to a
 * GeneralExportHeader by name only.
 */
namespace BusinessBaseCore.Models
{
    public class GeneralExportLines
    {
        public string ExportName { get; set; }
        public int FieldNumber { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public int FieldSize { get; set; }
        public string Condition { get; set; }
        public string Format { get; set; }
        public string Alignment { get; set; }
        public string Options { get; set; }
        public string LeadingSymbol { get; set; }
        public string StartEndSymbol { get; set; }
        public string Description { get; set; }
    }
}
