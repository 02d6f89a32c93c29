/*
 * Keeps a double raw figure and its fmt string together.
 */
namespace MarketDataProviderCore2;

public class RegularMarketChange
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
