/*
 * Keeps a double raw figure beside its fmt text.
 */
namespace MarketDataProviderCore2;

public class RevenueGrowth
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
