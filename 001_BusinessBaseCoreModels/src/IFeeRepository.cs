namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of FeeRepository that its callers use through this interface.
    /// </summary>
    public interface IFeeRepository
    {
    }
}
