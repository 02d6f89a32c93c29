/*
 * Three doubles (min, avg, max) with no ordering check between them.
 */
namespace MarketDataProviderCore2;

public class PeerEsgScorePerformance
{
    public double min { get; set; }
    public double avg { get; set; }
    public double max { get; set; }
}
