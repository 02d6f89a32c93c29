namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of FundsRepository that its callers use through this interface.
    /// </summary>
    public interface IFundsRepository
    {
        Fund GetFund(string fundcode);
    }
}
