/*
 * Holds a double raw target figure with its fmt text.
 */
namespace MarketDataProviderCore2;

public class TargetHighPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
