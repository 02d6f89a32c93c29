/*
 * Keeps a double raw with fmt; fmt is null until set.
 */
namespace MarketDataProviderCore2;

public class RegularMarketPreviousClose
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
