/*
 * Holds a double raw with two text forms, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class Volume
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
