/*
 * Holds the day low as a double raw beside its fmt string.
 */
namespace MarketDataProviderCore2;

public class RegularMarketDayLow
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
