/*
 * Pairs short order-duration codes with readable descriptions and builds a code-to-description
 * lookup from them. Each code field sits next to its description field, and GetDurationCodes joins
 * the pairs.
 */
using System.Collections.Generic;
namespace BusinessBaseCore.Models
{
    public static class DurationCodes
    {
        /// <summary>
        /// These are public static fields, not get-only properties, so other code can reassign
        /// them; GetDurationCodes reads whatever values they hold when it is called.
        /// </summary>
        public static string DayCode = "Day";
        public static string Day = "Active until the end of the current trading day";

        public static string GTDCode = "GTD";
        public static string GTD = "Good ‘till date";

        public static string GTCCode = "GTC";
        public static string GTC = "Good ‘till filled or cancelled";

        public static string DTCCode = "DTC";
        public static string DTC = "Day 'till cancelled";

        public static string GTEMCode = "GTEM";
        public static string GTEM = "Good ‘till extended market";

        public static string FOKCode = "FOK";
        public static string FOK = "Fill or kill";

        public static string IOCCode = "IOC";
        public static string IOC = "Immediate or cancel";

        public static string OPGCode = "OPG";
        public static string OPG = "Market/Limit on open";

        /// <summary>
        /// A new dictionary is built on each call, so a caller that edits its copy does not affect
        /// later callers.
        /// </summary>
        public static Dictionary<string, string> GetDurationCodes()
        {
            // The first entry maps the empty code to an empty description. If two codes ever held
            // the same value, this initializer would throw ArgumentException for the duplicate
            // key.
            Dictionary<string, string> retList = new Dictionary<string, string> {
                {"","" },
                {DayCode,Day},
                {GTDCode,GTD},
                {GTCCode,GTC },
                {DTCCode,DTC },
                {GTEMCode,GTEM },
                {FOKCode,FOK },
                {IOCCode,IOC },
                {OPGCode,OPG }
            };
            return retList;
        }
    }
}
