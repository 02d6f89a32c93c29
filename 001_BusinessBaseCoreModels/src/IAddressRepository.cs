namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of AddressRepository that its callers use through this interface.
    /// </summary>
    public interface IAddressRepository
    {
        string GetUserCriteria(string fieldName);
    }
}
