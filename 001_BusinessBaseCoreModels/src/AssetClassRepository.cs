/*
 * Holds the fixed asset-class names and maps each module to the classes its instruments may carry.
 * GetAssetClassList reads that map and, for a module without an entry, returns the union of all
 * classes.
 */
using System.Collections.Generic;
using System.Linq;

namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Asset classes of instruments, as DatabaseRepository.RunDatabaseScript writes them per module.
    /// </summary>
    public static class AssetClassRepository
    {
        public const string Equities = "Equities";
        public const string Funds = "Funds";
        public const string Properties = "Properties";
        public const string Collectables = "Collectables";
        public const string FixedIncome = "Fixed Income";
        public const string Cash = "Cash";
        public const string Debt = "Debt";
        public const string Derivatives = "Derivatives";
        public const string Forex = "Forex";
        public const string Index = "Index";
        public const string OtherAssets = "Other Assets";

        /// <summary>
        /// Keys match ordinally and case-sensitively. Funds sits under both Stocks and Fund, and
        /// Other Assets under both Stocks and Index.
        /// </summary>
        private static readonly Dictionary<string, List<string>> ByModule = new()
        {
            [Modules.Stocks] = new() { Equities, Funds, Properties, Collectables, OtherAssets },
            [Modules.Bonds] = new() { FixedIncome },
            [Modules.Money] = new() { Cash, Debt },
            [Modules.Derivat] = new() { Derivatives },
            [Modules.Forex] = new() { Forex },
            [Modules.Fund] = new() { Funds },
            [Modules.Index] = new() { Index, OtherAssets }
        };

        /// <summary>
        /// The asset classes an instrument of the module may have; every class for another module.
        /// </summary>
        public static List<string> GetAssetClassList(string module)
        {
            // Null becomes "" because TryGetValue throws on a null key. A known module gets the
            // stored list itself, so a caller that changes it changes later results; the fallback
            // is a new list with repeats removed.
            return ByModule.TryGetValue(module ?? "", out var list) ? list : ByModule.Values.SelectMany(l => l).Distinct().ToList();
        }
    }
}
