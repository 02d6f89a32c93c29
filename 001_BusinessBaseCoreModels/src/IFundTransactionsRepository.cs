namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of FundTransactionsRepository that its callers use through this interface.
    /// </summary>
    public interface IFundTransactionsRepository
    {
        IList<FundTransaction> GetTransactions(string criteria);
    }
}
