/*
 * Double raw paired with short fmt and longer longFmt strings.
 */
namespace MarketDataProviderCore2;

public class PositionIndirect
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
