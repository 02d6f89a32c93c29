/*
 * Pairs a double raw value with its fmt text; both are set independently.
 */
namespace MarketDataProviderCore2;

public class PegRatio
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
