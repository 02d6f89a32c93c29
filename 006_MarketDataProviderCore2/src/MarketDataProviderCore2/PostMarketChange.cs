/*
 * Pairs a double raw with fmt; the two are never synchronized by code.
 */
namespace MarketDataProviderCore2;

public class PostMarketChange
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
