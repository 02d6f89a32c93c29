/*
 * Pairs the price as a double raw with its formatted fmt string.
 */
namespace MarketDataProviderCore2;

public class RegularMarketPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
