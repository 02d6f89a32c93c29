/*
 * Holds a report's column definitions in two forms: lists of ReportColumn objects, and nine
 * parallel arrays of six slots each, where the same index across the arrays describes one column.
 */
using System.Xml.Serialization;
using System.Collections.Generic;


namespace BusinessBaseCore.Models
{
    public class ColumnCollection
    {
        public int Columns;
        public List<ReportColumn> ReportColumns = new List<ReportColumn>();
        public List<ReportColumn> SumFormulaColumns = new List<ReportColumn>();
        /// <summary>
        /// The arrays are fixed at six slots and do not follow later changes to Columns, so an
        /// index of 6 or more throws IndexOutOfRangeException.
        /// </summary>
        public string[] ColNames = new string[6];
        public int[] ColSizes = new int[6];
        public string[] ColTypes = new string[6];
        public string[] ColCaptions = new string[6];
        public string[] ColFields = new string[6];
        public string[] ColDescriptions = new string[6];
        public string[] ColGroups = new string[6];
        public string[] ColCaptionProperties = new string[6];
        public string[] ColFormulaProperties = new string[6];

        public ColumnCollection()
        {
            Columns = 6;
            // Every string slot is set to "" and every size to 0, so readers never meet a null
            // entry in the arrays.
            for (int i = 0; i < 6; i++)
            {
                ColNames[i] = "";
                ColSizes[i] = 0;
                ColTypes[i] = "";
                ColCaptions[i] = "";
                ColFields[i] = "";
                ColDescriptions[i] = "";
                ColGroups[i] = "";
                ColCaptionProperties[i] = "";
                ColFormulaProperties[i] = "";
            }
        }
    }
}
