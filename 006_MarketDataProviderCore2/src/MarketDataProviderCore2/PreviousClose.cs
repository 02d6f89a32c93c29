/*
 * Pairs the close figure as a double raw with its fmt string.
 */
namespace MarketDataProviderCore2;

public class PreviousClose
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
