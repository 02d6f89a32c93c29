namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of NAVRepository that its callers use through this interface.
    /// </summary>
    public interface INAVRepository
    {
    }
}
