/*
 * Holds the working settings for one report run, tied to the ReportRepository passed to the
 * constructor: filter lists and a selection as strings, column counts, graph column indexes and
 * per-column arrays.
 */
namespace BusinessBaseCore.Models
{
    public class ReportValues
    {
        public ReportRepository AktSett;
        public string ListPortfolios = "";
        public string ListInvestors = "";
        public string ListCurrencies = "";
        public string ListCategories = "";
        public string ListSymbols = "";
        public string SelectStr = "";
        public bool HTMLFixedSize;
        public int AntRapportKolonner;
        public int AntDetaljertKolonner;
        /// <summary>
        /// Both graph column indexes start at -1, which lies outside any valid array index.
        /// </summary>
        public int GraphColNr1 = -1;
        public int GraphColNr2 = -1;
        public int GraphLabelNr = 1;
        public bool HarScript;
        public int[] KolonneStørrelse;
        public int TotalKolStørrelse;
        public string[] DetaljertKolonne;
        public bool[] ErRapportKolonne;
        public string[] DetaljertType;
        public string HelpColumns = "";

        public ReportValues(ReportRepository Parent)
        {
            AktSett = Parent;
        }

        /// <summary>
        /// Replaces the three detail arrays with new arrays of length cols, which drops any earlier
        /// contents. KolonneStørrelse is not allocated here. A cols of 0 gives empty arrays, and a
        /// negative value throws OverflowException.
        /// </summary>
        public void SettDetaljert(int cols)
        {
            AntDetaljertKolonner = cols;
            DetaljertKolonne = new string[AntDetaljertKolonner];
            ErRapportKolonne = new bool[AntDetaljertKolonner];
            DetaljertType = new string[AntDetaljertKolonner];
        }
    }


}
