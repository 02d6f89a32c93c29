/*
 * Keeps a double raw with fmt; no check keeps the two consistent.
 */
namespace MarketDataProviderCore2;

public class ShortPercentOfFloat
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
