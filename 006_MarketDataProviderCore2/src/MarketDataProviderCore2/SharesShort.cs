/*
 * Stores a double raw with two strings, fmt and longFmt.
 */
namespace MarketDataProviderCore2;

public class SharesShort
{
    public double raw { get; set; }
    public string fmt { get; set; }
    public string longFmt { get; set; }
}
