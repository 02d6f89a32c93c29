/*
 * Holds a double raw score together with its fmt text.
 */
namespace MarketDataProviderCore2;

public class TotalEsg
{
    public double raw { get; set; }
    public string fmt { get; set; }
}
