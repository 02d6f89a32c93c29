/*
 * Pairs a double raw with fmt; fmt stays null until it is set.
 */
namespace MarketDataProviderCore2;

public class TrailingEps
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
