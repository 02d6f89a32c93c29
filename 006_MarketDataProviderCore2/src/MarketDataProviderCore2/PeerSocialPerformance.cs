/*
 * Holds min, avg and max as doubles with no validation between them.
 */
namespace MarketDataProviderCore2;

public class PeerSocialPerformance
{
    public double min { get; set; }
    public double avg { get; set; }
    public double max { get; set; }
}
