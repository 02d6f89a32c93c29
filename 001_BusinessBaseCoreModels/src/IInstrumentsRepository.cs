namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of InstrumentsRepository that its callers use through this interface.
    /// </summary>
    public interface IInstrumentsRepository
    {
    }
}
