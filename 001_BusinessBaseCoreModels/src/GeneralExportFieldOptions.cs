/*
 * Gives the display texts of the field options a general export can use, such as scaling by 100,
 * absolute value, decimal symbol, rejecting blank lines and inserting line breaks. Code that
 * compares against them must match the full text exactly.
 */
namespace BusinessBaseCore.Models
{
    public static class GeneralExportFieldOptions
    {
        public static string MultiplyWith100 = "Amount multiplied with 100";
        public static string AbsoluteValue = "Absolute value of amount"; 
        public static string AddSpaceBeforePositiveAmount = "Add Space before Amount if positive"; 
        public static string UsePeriodAsDecimalSymbol = "Use . as comma separator";
        public static string RejectEmptyLines = "Reject line from file if value of field is 0 er blank"; 
        public static string InsertCRLF = "Insert CRLF after field"; 
        public static string RequiredField = "Required field";
    }
}
