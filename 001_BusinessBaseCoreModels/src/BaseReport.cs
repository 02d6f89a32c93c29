/*
 * Describes a stored report definition: its module, names and titles in several languages, and its
 * fields, tables, criteria, sorting and grouping held as strings, plus numeric settings.
 * ReportCategoryValue lists the category numbers 1 to 8 that the int ReportCategory can be
 * compared with.
 */
namespace BusinessBaseCore.Models;

public class BaseReport
    {
        public string Module { get; set; }
        public string EnglishName { get; set; }
        public string EnglishTitle { get; set; }
        public string NorwegianName { get; set; }
        public string NorwegianTitle { get; set; }
        public string SwedishName { get; set; }
        public string Fields { get; set; }
        public string Tables { get; set; }
        public string Criteria { get; set; }
        public string Sorting { get; set; }
        public string GroupField { get; set; }
        public string PageBreak { get; set; }
        public string Description { get; set; }
        public string SumFields { get; set; }
        public int Header { get; set; }
        public int GrandTotal { get; set; }
        public int Direction { get; set; }
        public string Group { get; set; }
        public int ReportCategory { get; set; }
        public string DefaultColumns { get; set; }
        public string AddressTable { get; set; }
        public int CommandID { get; set; }
    }

    public class ReportCategoryValue
    {
        /// <summary>
        /// These are public static, not const, so they cannot appear as switch case labels. Any
        /// assignment to one changes the value for every reader.
        /// </summary>
        public static int CategoryPositions = 1;
        public static int CategoryTransactions = 2;
        public static int CategoryResult = 3;
        public static int CategoryPerformance = 4;
        public static int CategorySpecial = 5;
        public static int CategoryMaintain = 6;
        public static int CategoryTax = 7;
        public static int CategoryProReport = 8;
    }
