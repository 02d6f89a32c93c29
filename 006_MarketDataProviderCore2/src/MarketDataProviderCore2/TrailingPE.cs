/*
 * Holds a double raw ratio together with its fmt text.
 */
namespace MarketDataProviderCore2;

public class TrailingPE
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
