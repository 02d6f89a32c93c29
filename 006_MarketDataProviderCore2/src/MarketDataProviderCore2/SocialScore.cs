/*
 * Pairs a double raw score with its fmt text.
 */
namespace MarketDataProviderCore2;

public class SocialScore
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
