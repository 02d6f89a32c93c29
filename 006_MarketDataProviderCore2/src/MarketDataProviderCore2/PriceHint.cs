/*
 * Holds a double raw beside two text forms, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class PriceHint
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
