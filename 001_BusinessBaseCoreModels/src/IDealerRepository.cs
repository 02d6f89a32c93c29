namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of DealerRepository that its callers use through this interface.
    /// </summary>
    public interface IDealerRepository
    {
    }
}
