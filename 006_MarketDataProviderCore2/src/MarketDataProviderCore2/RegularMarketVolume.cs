/*
 * Holds a double raw together with two string forms, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class RegularMarketVolume
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
