/*
 * Turns a column type code string into the flags and options of a report column. The constructor
 * looks for each marker character anywhere in the string, so order does not matter and one string
 * can switch on many options. Matching is case-sensitive. Properties that are not switched on keep
 * their defaults: false for flags and null for PercentSumGroupingLevel and ColumnAlignment.
 */
namespace BusinessBaseCore.Models
{
    public class ColumnTypeClass
    {
        /// <summary>
        /// No marker sets ColumnNotANumber, so it stays false unless it is assigned after
        /// construction.
        /// </summary>
        public bool ColumnNotANumber { get; set; } 
        public bool ColumnDate { get; set; } 
        public bool ColumnOrdinarySum { get; set; } 
        public bool ColumnWeightSum { get; set; } 
        public bool InsertSumBreak { get; set; } 
        public bool OnlyFirstLevel { get; set; } 
        public bool OnlyAddSumFormulaValues { get; set; } 
        public bool DeleteEmpty { get; set; } 
        public bool IgnoreSumFromOther { get; set; } 
        public bool ShowPercentWeight { get; set; } 
        public string PercentSumGroupingLevel { get; set; } 
        public bool ShowCumulativeValues { get; set; } 
        public bool MultiplyValues  { get; set; } 
        public bool MakeColumnUnique { get; set; } 
        public bool HideColumn { get; set; } 
        public bool ColumnIsVBScript { get; set; } 
        public bool UserDefinedColumn { get; set; } 
        public bool EstimateAfterGrouping { get; set; } 
        public string ColumnAlignment { get; set; } 

        /// <summary>
        /// A null columnType throws on the first Contains call, and an empty one leaves every flag
        /// false. Example: "SB%1&lt;" sets InsertSumBreak, ColumnOrdinarySum and ShowPercentWeight,
        /// takes "1" as PercentSumGroupingLevel and sets ColumnAlignment to "Left".
        /// </summary>
        public ColumnTypeClass(string columnType)
        {
            if (columnType.Contains("B"))
                this.InsertSumBreak = true;
            if (columnType.Contains("S"))
                this.ColumnOrdinarySum = true;
            if (columnType.Contains("D"))
                this.ColumnDate = true;
            if (columnType.Contains("W"))
                this.ColumnWeightSum = true;
            if (columnType.Contains("L"))
                this.OnlyFirstLevel = true;
            if (columnType.Contains("O"))
                this.OnlyAddSumFormulaValues = true;
            if (columnType.Contains("N"))
                this.DeleteEmpty = true;
            if (columnType.Contains("G"))
                this.IgnoreSumFromOther = true;
            if (columnType.Contains("%"))
            {
                this.ShowPercentWeight = true;
                // The grouping level is the single character right after the first %, and it is
                // taken only when % is not the last character. That character is still tested as a
                // marker as well, so "%S" gives level "S" and also sets ColumnOrdinarySum.
                if (columnType.IndexOf("%") < (columnType.Length - 1))
                    this.PercentSumGroupingLevel = columnType.Substring(columnType.IndexOf("%") + 1, 1);
            }
            if (columnType.Contains("C"))
                this.ShowCumulativeValues = true;
            if (columnType.Contains("X"))
                this.MultiplyValues = true;
            if (columnType.Contains("Q"))
                this.MakeColumnUnique = true;
            if (columnType.Contains("H"))
                this.HideColumn = true;
            if (columnType.Contains("V"))
                this.ColumnIsVBScript = true;
            if (columnType.Contains("U"))
                this.UserDefinedColumn = true;
            if (columnType.Contains("E"))
                this.EstimateAfterGrouping = true;
            // Alignment markers are tested in the order <, ^, >, so the first one present in that
            // order wins. With none of them, ColumnAlignment stays null.
            if (columnType.Contains("<"))
                this.ColumnAlignment = "Left";
            else if (columnType.Contains("^"))
                this.ColumnAlignment = "Center";
            else if (columnType.Contains(">"))
                this.ColumnAlignment = "Right";
        }
    }
}
