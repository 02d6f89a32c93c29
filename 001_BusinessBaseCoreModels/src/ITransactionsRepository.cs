namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of TransactionsRepository that its callers use through this interface.
    /// </summary>
    public interface ITransactionsRepository
    {
    }
}
