/*
 * Defines two data holders: ReportColumn stores one column's name, caption and description in
 * Inter, Local and Swedish variants plus size, field, type, group and property strings, and
 * HeaderField carries a named, tagged value for a header or footer.
 */
using System.Xml.Serialization;
using System;


namespace BusinessBaseCore.Models
{
    /// <summary>
    /// No property has an initializer, so a new instance holds null strings and a ColSize of 0
    /// until set.
    /// </summary>
    [Serializable]
    public class ReportColumn
    {
        public string ColNameInter { get; set; }
        public string ColNameLocal { get; set; }
        public string ColNameSwedish { get; set; }
        public string ColCaptionInter { get; set; }
        public string ColCaptionLocal { get; set; }
        public string ColCaptionSwedish { get; set; }
        public string ColCaptionParsed { get; set; }
        public int ColSize { get; set; }
        public string ColField { get; set; }
        public string ColType { get; set; }
        public string ColDescriptionInter { get; set; }
        public string ColDescriptionLocal { get; set; }
        public string ColDescriptionSwedish { get; set; }
        public string ColGroup { get; set; }
        public string ColCaptionProperties { get; set; }
        public string ColFormulaProperties { get; set; }
    }

    public class HeaderField
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string Tag { get; set; }
        public bool IsFooterField { get; set; }
        /// <summary>
        /// DataType is kept apart from Value, so a field's type is still known when Value is null.
        /// </summary>
        public Type DataType { get; set; }
    }
}
