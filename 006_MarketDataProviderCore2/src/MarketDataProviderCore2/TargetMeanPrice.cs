/*
 * Keeps a double raw and its fmt display string together.
 */
namespace MarketDataProviderCore2;

public class TargetMeanPrice
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
