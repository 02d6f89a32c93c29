/*
 * Names the program's modules as fixed strings returned by read-only static properties;
 * Order.PriceDivide, for one, compares Order.Module with Modules.Bonds.
 */
namespace BusinessBaseCore.Models
{
    public static class Modules
    {
        public static string Service
        {
            get { return "Service"; }
        }

        public static string Stocks
        {
            get { return "Stocks"; }
        }

        public static string Bonds
        {
            get { return "Bonds"; }
        }

        public static string Money
        {
            get { return "Money"; }
        }

        public static string Derivat
        {
            get { return "Derivat"; }
        }

        public static string Forex
        {
            get { return "Forex"; }
        }

        public static string Ledger
        {
            get { return "Ledger"; }
        }

        public static string History
        {
            get { return "History"; }
        }

        public static string Fund
        {
            get { return "Fund"; }
        }

        public static string Total
        {
            get { return "Total"; }
        }

        public static string Index
        {
            get { return "Index"; }
        }

        public static string All
        {
            get { return "All"; }
        }

        /// <summary>
        /// Returns the six instrument modules Stocks, Bonds, Money, Derivat, Forex and Index,
        /// leaving out Service, Ledger, History, Fund, Total and All. It builds a new list on each
        /// call, so callers may change it.
        /// </summary>
        public static List<string> GetInstrumentModuleList()
        {
            return new List<string> { Stocks, Bonds, Money, Derivat, Forex, Index };
        }

        /// <summary>
        /// Same six names in the same order, as an array. Both members list them separately, so
        /// adding a module means editing each.
        /// </summary>
        public static string[] GetInstrumentModuleArray()
        {
            return new string[] { Stocks, Bonds, Money, Derivat, Forex, Index };
        }
    }
}
