/*
 * Stores the opening figure as a double raw plus its fmt text.
 */
namespace MarketDataProviderCore2;

public class RegularMarketOpen
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
