/*
 * Holds a double raw together with fmt and longFmt strings.
 */
namespace MarketDataProviderCore2;

public class SellInfoCount
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
