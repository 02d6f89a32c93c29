namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of OrderRepository that its callers use through this interface.
    /// </summary>
    public interface IOrderRepository
    {
    }
}
