/*
 * Gives short code strings for fee kinds through get-only properties, so callers cannot reassign
 * them.
 */
namespace BusinessBaseCore.Models
{
    public static class FeeCode
    {
        public static string AdministrationFee { get { return "A"; } }
        public static string CustodyFee { get { return "CU"; } }
        public static string DeferredTax { get { return "T"; } }
        public static string Interest { get { return "I"; } }
    }
}
