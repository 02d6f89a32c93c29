namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of InstrumentsRepository that its callers use through this interface.
    /// </summary>
    public interface IInstrumentsRepository
    {
        Instruments? GetInstrument(string symbol);

        decimal RoundLot(string symbol, decimal quantity);
    }
}
