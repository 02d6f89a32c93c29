namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of CorporateActionRepository that its callers use through this interface.
    /// </summary>
    public interface ICorporateActionRepository
    {
    }
}
