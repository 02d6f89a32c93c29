/*
 * Contract of CashRepository for cash balances and accrued interest as Position lists, the default
 * investment account lookup, and money postings.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CashRepository that its callers use through this interface.
    /// </summary>
    public interface ICashRepository
    {
        List<Position> AccruedInterest(string investor, string account, DateTime fromDate, DateTime toDate);

        List<Position> GetBalanceList(string investor, string account, DateTime balanceDate, bool balanceOnPayDate, bool ignoreZeroBalance);

        /// <summary>
        /// portfolioCode is optional and defaults to empty.
        /// </summary>
        Instruments GetDefaultInvestmentAccount(string investor, string currencyCode, string portfolioCode = "");

        /// <summary>
        /// payDate is the only nullable date and paid defaults to false; the outcome comes back as
        /// a string.
        /// </summary>
        string UpdateToMoney(string investmentAccount, string investor, string counterpart, decimal amount, string currencyCode, decimal currencyRate, DateTime transDate, DateTime settlementDate, DateTime? payDate, string sourceModule, string transType, string sourceType, long? sourceTransnumber, string textField, string paymentDescription, bool paid = false);

        string UpdateToMoneyExisting(long? transnumber, long? sourceTransnumber, string textField, decimal amount);
    }
}
