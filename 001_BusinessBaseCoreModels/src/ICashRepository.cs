namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CashRepository that its callers use through this interface.
    /// </summary>
    public interface ICashRepository
    {
    }
}
