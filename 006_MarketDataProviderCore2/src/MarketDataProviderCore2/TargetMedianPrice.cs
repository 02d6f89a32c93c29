/*
 * Holds a double raw value beside its fmt text.
 */
namespace MarketDataProviderCore2;

public class TargetMedianPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
