/*
 * Stores min, avg and max as doubles; each defaults to zero until set.
 */
namespace MarketDataProviderCore2;

public class PeerGovernancePerformance
{
    public double min { get; set; }
    public double avg { get; set; }
    public double max { get; set; }
}
