namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of PeopleData that its callers use through this interface.
    /// </summary>
    public interface IPeopleData
    {
    }
}
