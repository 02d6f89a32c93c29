namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of HistoryRepository that its callers use through this interface.
    /// </summary>
    public interface IHistoryRepository
    {
        decimal? GetHistoricRate(string symbol, DateTime rateDate, bool divideRate = true);
    }
}
