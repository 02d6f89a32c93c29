/*
 * Supplies fixed labels that tag a daily value as interest or fee.
 */
namespace BusinessBaseCore.Models
{
    public static class DailyValueType
    {
        public static string Interest { get { return "Interest"; } }
        public static string Fee { get { return "Fee"; } }
    }
}
