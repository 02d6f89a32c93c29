/*
 * Holds min, avg and max as doubles; nothing checks that min ≤ avg ≤ max.
 */
namespace MarketDataProviderCore2;

public class PeerEnvironmentPerformance
{
    public double min { get; set; }
    public double avg { get; set; }
    public double max { get; set; }
}
