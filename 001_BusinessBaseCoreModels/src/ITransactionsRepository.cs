/*
 * Contract of TransactionsRepository: expense calculation, transaction lists, cost transactions
 * for a sale, and saving or deleting the links between sale and buy transactions.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of TransactionsRepository that its callers use through this interface.
    /// </summary>
    public interface ITransactionsRepository
    {
        decimal CalculateExpenses(string investor, string symbol, string broker, string module, string transType, decimal number, decimal rate);

        bool DeleteTransLinkAndUpdateRestInBase(Transactions saleTrans);

        /// <summary>
        /// Returns the percent, fixed and minimum expense factors through out parameters rather
        /// than a result.
        /// </summary>
        void ExpensesFactors(string investor, string symbol, string broker, string module, string transType, out decimal expensesPercent, out decimal expensesFixed, out decimal expensesMinimum);

        Task<IList<Transactions>> GetCostTransactions(Transactions saleTransaction, string module, bool showConnected, bool showAverage);

        Task<IList<Transactions>> GetTransactionsList(Transactions transactionCriteria, string advancedCriteria, string orderBy = "Transnumber");

        Task<bool> UpdateTransLinkAndCostFieldsToBase(IList<Transactions> buyTransactions, Transactions saleTransaction);
    }
}
