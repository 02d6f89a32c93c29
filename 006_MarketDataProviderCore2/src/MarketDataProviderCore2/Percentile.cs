/*
 * Holds a raw double beside its fmt string; fmt stays null unless assigned.
 */
namespace MarketDataProviderCore2;

public class Percentile
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
