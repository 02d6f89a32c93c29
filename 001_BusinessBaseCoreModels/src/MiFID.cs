/*
 * Supplies the three MiFID client category codes PROF, ELIG and NPRO with their English names;
 * GetName maps a code to its name.
 */
namespace BusinessBaseCore.Models
{
    public static class MiFID
    {
        public static string PROF
        {
            get { return "PROF"; }
        }

        public static string ELIG
        {
            get { return "ELIG"; }
        }

        public static string NPRO
        {
            get { return "NPRO"; }
        }

        public static string PROFName
        {
            get { return "Professional Clients"; }
        }

        public static string ELIGName
        {
            get { return "Eligible Counterparties"; }
        }

        public static string NPROName
        {
            get { return "Non-Professional Clients"; }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality. "ELIG" returns "Eligible Counterparties", while
        /// "elig", null or any unknown code returns an empty string.
        /// </summary>
        public static string GetName(string MiFIDCode)
        {
            if (MiFIDCode == PROF)
            {
                return PROFName;
            }
            else
            if (MiFIDCode == ELIG)
            {
                return ELIGName;
            }
            else
            if (MiFIDCode == NPRO)
            {
                return NPROName;
            }
            else
                return "";
        }
    }
}
