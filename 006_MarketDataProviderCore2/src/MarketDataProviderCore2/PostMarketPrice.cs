/*
 * Holds the price as a double raw plus its fmt text.
 */
namespace MarketDataProviderCore2;

public class PostMarketPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
