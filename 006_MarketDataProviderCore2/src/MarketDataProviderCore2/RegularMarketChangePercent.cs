/*
 * Holds a double raw and fmt; the two are set independently.
 */
namespace MarketDataProviderCore2;

public class RegularMarketChangePercent
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
