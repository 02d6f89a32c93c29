using CommonUtilsCore;
using DatabaseDefinitionCore;

namespace BusinessBaseCore.Models
{
    public static class CurrencyRepository
    {
        /// <summary>
        /// Currency2.Divide of a currency: the number of units its rate is quoted for; 1 when unknown or 0.
        /// </summary>
        public static decimal CurrencyDivide(string currencyCode)
        {
            decimal divide = Parse.ParseDecimal(DatabaseHandler.Databases.ServiceBase.GetFieldValue("Currency2", "Divide", "Code='" + (currencyCode ?? "").Replace("'", "''") + "'", "", "", ""));
            return divide == 0 ? 1 : divide;
        }
    }
}
