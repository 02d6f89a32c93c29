/*
 * Pairs a double raw with fmt; raw reads zero if never assigned.
 */
namespace MarketDataProviderCore2;

public class TargetLowPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
