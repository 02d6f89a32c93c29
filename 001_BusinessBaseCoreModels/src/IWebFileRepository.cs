namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of WebFileRepository that its callers use through this interface.
    /// </summary>
    public interface IWebFileRepository
    {
        string WebGetFile(string url, string localPath);
    }
}
