namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of HistoryRepository that its callers use through this interface.
    /// </summary>
    public interface IHistoryRepository
    {
    }
}
