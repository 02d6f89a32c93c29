namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of PositionsRepository that its callers use through this interface.
    /// </summary>
    public interface IPositionsRepository
    {
    }
}
