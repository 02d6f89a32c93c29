/*
 * Holds a double raw ratio together with its fmt string.
 */
namespace MarketDataProviderCore2;

public class ShortRatio
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
