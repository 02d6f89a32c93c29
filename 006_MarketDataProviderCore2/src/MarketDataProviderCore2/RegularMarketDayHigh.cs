/*
 * Pairs the day high as a double raw with its fmt text.
 */
namespace MarketDataProviderCore2;

public class RegularMarketDayHigh
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
