namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of MemoRepository that its callers use through this interface.
    /// </summary>
    public interface IMemoRepository
    {
    }
}
