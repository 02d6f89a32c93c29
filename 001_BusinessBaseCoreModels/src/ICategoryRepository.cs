namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CategoryRepository that its callers use through this interface.
    /// </summary>
    public interface ICategoryRepository
    {
    }
}
