/*
 * Keeps a double raw average beside its fmt string.
 */
namespace MarketDataProviderCore2;

public class TwoHundredDayAverage
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
