namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of ShareholderTransactionsRepository that its callers use through this interface.
    /// </summary>
    public interface IShareholderTransactionsRepository
    {
        IList<ShareholderTransaction> GetTransactions(string criteria);
    }
}
