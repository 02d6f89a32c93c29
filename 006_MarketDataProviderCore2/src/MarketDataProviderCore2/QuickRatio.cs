/*
 * Pairs a double raw with its fmt display text.
 */
namespace MarketDataProviderCore2;

public class QuickRatio
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
