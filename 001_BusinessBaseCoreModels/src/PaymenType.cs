/*
 * Single-letter codes for payment types, exposed as read-only static properties so callers compare
 * against one fixed value per type.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// All eleven letters are distinct, so a code maps back to exactly one payment type.
    /// </summary>
    public static class PaymenType
    {
        public static string AdministrationFee
        {
            get { return "A"; }
        }        
        public static string FundFee
        {
            get { return "F"; }
        }
        public static string DealerFee
        {
            get { return "S"; }
        }
       public static string ManagementFee
        {
            get { return "M"; }
        }
       public static string VariousPayment
        {
            get { return "V"; }
        }
       public static string InterestPayment
        {
            get { return "I"; }
        }
       public static string Dividend
        {
            get { return "D"; }
        }
       public static string PerformanceFee
        {
            get { return "P"; }
        }
       public static string BankInterest
        {
            get { return "B"; }
        }
        public static string CustodyFee
        {
            get { return "C"; }
        }
        public static string TaxPayment
        {
            get { return "T"; }
        }
    }
}
