/*
 * min and max are ints, while avg is a double, so fractional bounds cannot be stored.
 */
namespace MarketDataProviderCore2;

public class PeerHighestControversyPerformance
{
    public int min { get; set; }
    public double avg { get; set; }
    public int max { get; set; }
}
