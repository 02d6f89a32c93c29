/*
 * Holds a double raw with fmt; raw reads zero if never set.
 */
namespace MarketDataProviderCore2;

public class RecommendationMean
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
