/*
 * Exposes fixed module names as read-only static string properties, each getter returning a
 * literal equal to its property name, so callers compare Module values against one shared
 * spelling.
 */
namespace MarketDataProviderCore
{
    public static class Modules2
    {
        public static string Service
        {
            get
            {
                return "Service";
            }

        }
        public static string Stocks
        {
            get
            {
                return "Stocks";
            }

        }
        public static string Bonds
        {
            get
            {
                return "Bonds";
            }

        }
        public static string Money
        {
            get
            {
                return "Money";
            }

        }
        /// <summary>
        /// Stocks, Bonds and Derivat are the values the Millistream price update compares against
        /// the Module column, together with a literal "Index".
        /// </summary>
        public static string Derivat
        {
            get
            {
                return "Derivat";
            }

        }
        public static string Forex
        {
            get
            {
                return "Forex";
            }

        }
        public static string Ledger
        {
            get
            {
                return "Ledger";
            }

        }
        public static string History
        {
            get
            {
                return "History";
            }

        }
        public static string Fund
        {
            get
            {
                return "Fund";
            }

        }
        public static string Total
        {
            get
            {
                return "Total";
            }

        }
        public static string All
        {
            get
            {
                return "All";
            }

        }
    }
}
