/*
 * Bundles a description, the column, table, criteria, having, grouping and order texts of a view,
 * and the DataConnector it uses.
 */
using DBConnectionCore;

namespace BusinessBaseCore.Models
{
    public class ViewDataInfo
    {
        public string Description { get; set; }
        public string ViewColumns { get; set; }
        public string ViewTables { get; set; }
        public string ViewCriteria { get; set; }
        public string ViewHaving { get; set; }
        public string ViewGrouping { get; set; }
        public string ViewOrder { get; set; }
        public DataConnector ViewConnection { get; set; }
    }
}
