namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CashFlowRepository that its callers use through this interface.
    /// </summary>
    public interface ICashFlowRepository
    {
    }
}
