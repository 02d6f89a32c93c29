/*
 * Holds a double raw and two string renderings, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class PositionDirect
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
