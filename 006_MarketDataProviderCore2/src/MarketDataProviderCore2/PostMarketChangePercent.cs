/*
 * Stores a double raw and fmt text; raw defaults to zero when unset.
 */
namespace MarketDataProviderCore2;

public class PostMarketChangePercent
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
