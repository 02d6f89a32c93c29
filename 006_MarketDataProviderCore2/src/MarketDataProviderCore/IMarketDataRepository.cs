using BusinessBaseCore.Models;

namespace MarketDataProviderCore
{
    public interface IMarketDataRepository
    {
        /// <summary>
        /// clearLog selects whether the log is cleared before the historic price update.
        /// </summary>
        void UpdateHistoricPrice(bool clearLog);
        /// <summary>
        /// garrofenSymbol is optional and defaults to an empty string.
        /// </summary>
        Instruments AddProviderInstrument(string providerSymbol, string garrofenSymbol = "");
    }
}
